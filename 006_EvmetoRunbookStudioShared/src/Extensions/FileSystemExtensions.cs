using System.IO;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class FileSystemExtensions
    {
        /// <summary>
        /// A name that a single file or folder can take: not empty, not "." or "..", and free of
        /// the characters that file names may not hold.
        /// </summary>
        public static bool IsValidFileName(this string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return false;
            }

            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static bool IsHidden(this DirectoryInfo directory)
        {
            return (directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        }
    }
}
