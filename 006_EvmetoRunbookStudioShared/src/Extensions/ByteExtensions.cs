/*
 * Wraps Base64 encoding and raw deflate compression of byte arrays; Decompress reverses Compress,
 * so bytes stored by one must be read back with the other.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class ByteExtensions
    {
        public static string ToBase64String(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Compress
        /// </summary>
        /// <remarks>
        /// Adapted from https://stackoverflow.com/a/8632462
        /// Do not use GZip, see https://stackoverflow.com/questions/4488803/diferencies-between-gzipstream-and-deflatestream-when-compressing
        /// </remarks>
        public static byte[] Compress(this byte[] data)
        {
            using (var output = new MemoryStream())
            {
                // The deflate stream must be disposed before ToArray so that its last compressed
                // block is written to output; ToArray still works after that dispose closes the
                // memory stream.
                using (var deflateStream = new DeflateStream(output, CompressionLevel.Optimal))
                {
                    deflateStream.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] bytes)
        {
            using (var compressedStream = new MemoryStream(bytes))
            {
                using (var outputStream = new MemoryStream())
                {
                    // The input must be raw deflate data, such as Compress produces.
                    using (var decompressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(outputStream);
                    }

                    return outputStream.ToArray();
                }
            }
        }
    }
}
