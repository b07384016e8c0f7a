/*
 * Declares a disposable wrapper over file system, clipboard, temporary file and password-protected
 * archive operations, together with a system identifier and a discovery call. Paths are passed as
 * strings, and overwriting is opted into through flags that default to false where a default is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace Evmeto.RunbookStudio.Services
{
    public interface IFileService : IDisposable
    {
        void CopyDirectory(string sourceDirName, string destDirName, bool overwrite);
        void CopyFile(string sourcePath, string destinationPath, bool overWrite=false);
        /// <summary>
        /// Returns a list of strings, unlike the other clipboard copy methods, which return
        /// nothing.
        /// </summary>
        IList<string> CopyFilesToClipboard(IEnumerable<string> paths);

        void CopyImageToClipboard(System.Windows.Media.Imaging.BitmapSource image);

        void CopyTextToClipboard(string text);

        void CreateDirectory(string path);
        /// <summary>
        /// Returns a Stream opened with the given FileMode and FileAccess; Stream is IDisposable.
        /// </summary>
        Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess);
        /// <summary>
        /// Writes the given bytes as a named entry in a zip file protected by a SecureString
        /// password; ExtractArchiveWithPassword below reads an entry back as bytes, given the same
        /// kind of password.
        /// </summary>
        void CreateSecureZipFile(byte[] data, string entryName, string filePath, SecureString password);

        string CreateTempDirectory();

        string CreateTempFile();

        void DeleteDirectory(string path, bool recursive);

        void DeleteFile(string filePath);

        /// <summary>
        /// DirectoryExists and FolderExists further down have the same signature.
        /// </summary>
        bool DirectoryExists(string path);

        byte[] ExtractArchiveWithPassword(string filePath, string entryName, System.Security.SecureString password);

        bool FileExists(string path);

        bool FolderExists(string path);

        IEnumerable<string> GetAllDirectories(string path);
        /// <summary>
        /// searchPattern is used as the file search pattern; when recursive is false only the top
        /// directory is searched.
        /// </summary>
        IEnumerable<string> GetAllFiles(string path, string searchPattern=null, bool recursive=false);

        string GetClipboardText();

        string GetCurrentDirectory();

        IList<string> GetFilesFromClipboard();

        DateTime GetLastAccessTime(string path);

        DateTime GetLastWriteTime(string path);

        Guid GetSystemId();
        IEnumerable<string> GetTopDirectoriesOnly(string path);

        string GetUniqueDirectoryName(string path);

        /// <summary>
        /// Takes a command name and optional string data, which defaults to null, and returns a
        /// string.
        /// </summary>
        string InvokeDiscovery(string commandName, string data = null);
        bool IsDirectoryEmpty(string path);
        void MoveDirectory(string sourceDirName, string destDirName, bool overwrite = false);
        /// <summary>
        /// Returns a bool, while MoveDirectory above returns nothing.
        /// </summary>
        bool MoveFile(string sourcePath, string destinationPath, bool overWrite=false);

        /// <summary>
        /// Takes an extension and returns a path string, whereas CreateTempFile takes no arguments.
        /// </summary>
        string NewTempFilePath(string ext);

        void OpenFolderLocation(string path);

        byte[] ReadAllBytes(string path);

        string ReadAllText(string path);

        string ReadFirstLine(string path);
        void RenameDirectory(string sourceDirectoryName, string newName);
        void RenameFile(string sourceFileName, string newName);
        void WriteAllBytes(string path, byte[] bytes);
        void WriteAllText(string path, string content);

        /// <summary>
        /// The only asynchronous member; it reads content addressed by a Uri rather than a path
        /// string.
        /// </summary>
        System.Threading.Tasks.Task<string> ReadContentFileAsync(Uri uri);
    }
}
