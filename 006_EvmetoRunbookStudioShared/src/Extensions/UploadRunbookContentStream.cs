using System.IO;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <summary>
    /// This class ensures that the stream will not be closed when uploading.
    /// </summary>
    public class UploadRunbookContentStream : MemoryStream
    {
        public UploadRunbookContentStream(byte[] buffer)
            : base(buffer)
        {
        }

        /// <summary>
        /// Dispose is left empty so the buffer stays usable after a consumer disposes the stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
