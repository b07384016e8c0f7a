/*
 * Treats two Git file-system entries as equal when they have the same runtime type and ordinally
 * equal FullPath; hashing uses FullPath alone, which matches that rule.
 */
namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class FileSystemInfoComparer : IEqualityComparer<GitFileSystemInfo>
{
    public bool Equals(GitFileSystemInfo? x, GitFileSystemInfo? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x == null || y == null) return false;
        if (x.GetType() != y.GetType()) return false;
        return x.FullPath.Equals(y.FullPath, StringComparison.Ordinal);
    }

    public int GetHashCode(GitFileSystemInfo obj)
    {
        return obj.FullPath.GetHashCode();
    }
}
