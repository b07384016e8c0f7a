using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.Shared.Discovery;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// The disk, the clipboard, temporary paths and the Discovery program, as the view models and
    /// services reach them.
    /// </summary>
    public sealed class FileService : IFileService
    {
        /// <summary>
        /// The Discovery program is installed beside this program's own exe.
        /// </summary>
        private const string DiscoveryProgram = "Evmeto.RunbookStudio.Discovery.exe";

        /// <summary>
        /// The request that ends the Discovery program's message loop.
        /// </summary>
        private const string ShutdownCommand = "shutdown";

        /// <summary>
        /// As long as the Discovery program itself waits to connect.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        private readonly object _lock = new();
        private readonly List<string> _tempPaths = [];

        public void CopyDirectory(string sourceDirName, string destDirName, bool overwrite)
        {
            Directory.CreateDirectory(destDirName);

            foreach (var file in Directory.EnumerateFiles(sourceDirName))
            {
                File.Copy(file, Path.Combine(destDirName, Path.GetFileName(file)), overwrite);
            }

            foreach (var directory in Directory.EnumerateDirectories(sourceDirName))
            {
                CopyDirectory(directory, Path.Combine(destDirName, Path.GetFileName(directory)), overwrite);
            }
        }

        public void CopyFile(string sourcePath, string destinationPath, bool overWrite = false)
        {
            File.Copy(sourcePath, destinationPath, overWrite);
        }

        /// <summary>
        /// Puts the paths that exist on the clipboard as a file list and returns them.
        /// </summary>
        public IList<string> CopyFilesToClipboard(IEnumerable<string> paths)
        {
            var existing = paths.Where(x => File.Exists(x) || Directory.Exists(x)).ToList();
            var fileList = new StringCollection();
            fileList.AddRange(existing.ToArray());
            Clipboard.SetFileDropList(fileList);
            return existing;
        }

        public void CopyImageToClipboard(BitmapSource image)
        {
            Clipboard.SetImage(image);
        }

        public void CopyTextToClipboard(string text)
        {
            Clipboard.SetText(text);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return new FileStream(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Writes a zip with the one entry, encrypted with the password.
        /// </summary>
        public void CreateSecureZipFile(byte[] data, string entryName, string filePath, SecureString password)
        {
            SmartConnectionSerializer.CreateSecureZipFile(data, entryName, filePath, password);
        }

        public string CreateTempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            RememberTempPath(path);
            return path;
        }

        public string CreateTempFile()
        {
            var path = Path.GetTempFileName();
            RememberTempPath(path);
            return path;
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Removes the temporary files and folders made here that are still there.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var path in _tempPaths)
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, recursive: true);
                    }
                    else if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }

                _tempPaths.Clear();
            }
        }

        /// <summary>
        /// The bytes of the entry whose name matches (ignoring case), or none when the archive has
        /// no such entry.
        /// </summary>
        public byte[] ExtractArchiveWithPassword(string filePath, string entryName, SecureString password)
        {
            return SmartConnectionSerializer.ExtractArchiveWithPassword(filePath, entryName, password);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public IEnumerable<string> GetAllDirectories(string path)
        {
            return Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories);
        }

        public IEnumerable<string> GetAllFiles(string path, string? searchPattern = null, bool recursive = false)
        {
            return Directory.EnumerateFiles(path, searchPattern ?? "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public string GetClipboardText()
        {
            return Clipboard.GetText();
        }

        public string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// The file list on the clipboard, or none when it holds something else.
        /// </summary>
        public IList<string> GetFilesFromClipboard()
        {
            if (!Clipboard.ContainsFileDropList())
            {
                return [];
            }

            return Clipboard.GetFileDropList().Cast<string>().ToList();
        }

        public DateTime GetLastAccessTime(string path)
        {
            return File.GetLastAccessTime(path);
        }

        public DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        /// <summary>
        /// The machine's id, as the Discovery program reads it.
        /// </summary>
        public Guid GetSystemId()
        {
            return Guid.Parse(InvokeDiscovery("get-system-id"));
        }

        public IEnumerable<string> GetTopDirectoriesOnly(string path)
        {
            return Directory.EnumerateDirectories(path, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// The path itself when nothing is there yet, otherwise the first free of "path (2)",
        /// "path (3)" ...
        /// </summary>
        public string GetUniqueDirectoryName(string path)
        {
            var result = path;

            for (var i = 2; Directory.Exists(result) || File.Exists(result); i++)
            {
                result = $"{path} ({i})";
            }

            return result;
        }

        /// <summary>
        /// Starts the Discovery program on a new pipe, sends it the one command and hands back its
        /// data. The program connects to the pipe named by its first argument; both sides exchange
        /// UTF-8 JSON messages: a DiscoveryRequest, then the DiscoveryResponse, and a "shutdown"
        /// request at the end. A failed command throws a DiscoveryException with its error.
        /// </summary>
        public string InvokeDiscovery(string commandName, string? data = null)
        {
            var pipeName = "Evmeto.RunbookStudio.Discovery." + Guid.NewGuid().ToString("N");

            using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            using var process = StartDiscoveryProgram(pipeName);

            using (var timeout = new CancellationTokenSource(ConnectTimeout))
            {
                try
                {
                    pipe.WaitForConnectionAsync(timeout.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    throw new DiscoveryException($"The Discovery program did not connect within {ConnectTimeout.TotalSeconds} seconds.");
                }
            }

            DiscoveryResponse? response;
            try
            {
                WriteMessage(pipe, JsonConvert.SerializeObject(new DiscoveryRequest(commandName) { RequestData = data ?? string.Empty }));

                var responseText = ReadMessage(pipe) ?? throw new DiscoveryException($"The Discovery program closed the pipe before answering '{commandName}'.");
                response = JsonConvert.DeserializeObject<DiscoveryResponse>(responseText);
            }
            finally
            {
                if (pipe.IsConnected)
                {
                    WriteMessage(pipe, JsonConvert.SerializeObject(new DiscoveryRequest(ShutdownCommand)));
                }

                process.WaitForExit();
            }

            if (response is null || !response.Success)
            {
                throw new DiscoveryException(response?.Error ?? $"The Discovery program gave no answer to '{commandName}'.");
            }

            return response.Data;
        }

        public bool IsDirectoryEmpty(string path)
        {
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// With overwrite, a folder already at the destination is deleted first.
        /// </summary>
        public void MoveDirectory(string sourceDirName, string destDirName, bool overwrite = false)
        {
            if (overwrite && Directory.Exists(destDirName))
            {
                Directory.Delete(destDirName, recursive: true);
            }

            Directory.Move(sourceDirName, destDirName);
        }

        public bool MoveFile(string sourcePath, string destinationPath, bool overWrite = false)
        {
            if (!File.Exists(sourcePath) || (!overWrite && File.Exists(destinationPath)))
            {
                return false;
            }

            try
            {
                File.Move(sourcePath, destinationPath, overWrite);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The extension may be given with or without its dot.
        /// </summary>
        public string NewTempFilePath(string ext)
        {
            var extension = string.IsNullOrEmpty(ext) || ext.StartsWith('.') ? ext : "." + ext;
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }

        /// <summary>
        /// Shows the folder in the desktop's file manager.
        /// </summary>
        public void OpenFolderLocation(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Null for an empty file.
        /// </summary>
        public string ReadFirstLine(string path)
        {
            return File.ReadLines(path).FirstOrDefault()!;
        }

        /// <summary>
        /// A content file is shipped beside the program's exe, e.g. "/Runbook.gitignore".
        /// </summary>
        public Task<string> ReadContentFileAsync(Uri uri)
        {
            var path = Path.Combine(AppContext.BaseDirectory, uri.OriginalString.TrimStart('/'));
            return File.ReadAllTextAsync(path);
        }

        public void RenameDirectory(string sourceDirectoryName, string newName)
        {
            Directory.Move(sourceDirectoryName, Path.Combine(Path.GetDirectoryName(sourceDirectoryName)!, newName));
        }

        public void RenameFile(string sourceFileName, string newName)
        {
            File.Move(sourceFileName, Path.Combine(Path.GetDirectoryName(sourceFileName)!, newName));
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public void WriteAllText(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        private static Process StartDiscoveryProgram(string pipeName)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, DiscoveryProgram), pipeName)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                return Process.Start(startInfo) ?? throw new DiscoveryException("The Discovery program did not start.");
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new DiscoveryException($"The Discovery program could not be started: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// One whole message, or null when the other side closed the pipe.
        /// </summary>
        private static string? ReadMessage(PipeStream pipe)
        {
            using var stream = new MemoryStream();
            var buffer = new byte[4096];

            do
            {
                var bytesRead = pipe.Read(buffer, 0, buffer.Length);
                if (bytesRead == 0)
                {
                    return null;
                }

                stream.Write(buffer, 0, bytesRead);
            }
            while (!pipe.IsMessageComplete);

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private void RememberTempPath(string path)
        {
            lock (_lock)
            {
                _tempPaths.Add(path);
            }
        }

        private static void WriteMessage(PipeStream pipe, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }
    }
}
