/*
 * Immutable description of a file or directory path, built from a raw path plus attributes or from
 * a FileInfo or DirectoryInfo.
 */
using System.IO;
using EnsureThat;

namespace Evmeto.RunbookStudio.VersionControl;

public sealed class GitFileSystemInfo
{
    public GitFileSystemInfo(string fullPath, FileAttributes fileAttributes)
    {
        // Null or empty paths throw here, before any Path call runs.
        FullPath = Ensure.String.IsNotNullOrEmpty(fullPath);
        Name = Path.GetFileName(fullPath);
        DirectoryName = Path.GetDirectoryName(FullPath);
        // Masks out only the Directory flag, so other attribute bits such as ReadOnly or Hidden
        // have no effect on the result.
        IsDirectory = (fileAttributes & FileAttributes.Directory) != 0;
    }

    public GitFileSystemInfo(FileInfo fileInfo)
    {
        FullPath = Ensure.Any.IsNotNull(fileInfo)
                         .FullName;
        Name = Path.GetFileName(FullPath);
        DirectoryName = Path.GetDirectoryName(FullPath);
        IsDirectory = false;
    }

    public GitFileSystemInfo(DirectoryInfo directoryInfo)
    {
        FullPath = Ensure.Any.IsNotNull(directoryInfo)
                         .FullName;
        Name = Path.GetFileName(FullPath);
        DirectoryName = Path.GetDirectoryName(FullPath);
        IsDirectory = true;
    }

    /// <summary>
    /// Nullable because Path.GetDirectoryName returns null for a root path.
    /// </summary>
    public string? DirectoryName { get; }

    public string FullPath { get; }

    public bool IsDirectory { get; }

    public string Name { get; }
}
