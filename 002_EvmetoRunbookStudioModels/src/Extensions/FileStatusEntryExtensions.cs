using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// What a file's status tells about it. Each entry has one status, index states first.
    /// </summary>
    public static class FileStatusEntryExtensions
    {
        /// <summary>
        /// False once the file is deleted from the working tree (or from the index, which deletes
        /// it there too).
        /// </summary>
        public static bool FileExists(this FileStatusEntry entry)
        {
            ArgumentNullException.ThrowIfNull(entry);
            return entry.Status is not (GitFileStatus.DeletedFromWorkdir or GitFileStatus.DeletedFromIndex or GitFileStatus.Nonexistent);
        }

        public static bool IsConflict(this FileStatusEntry entry)
        {
            ArgumentNullException.ThrowIfNull(entry);
            return entry.Status == GitFileStatus.Conflicted;
        }

        /// <summary>
        /// A change recorded in the index, to go into the next commit.
        /// </summary>
        public static bool IsStaged(this FileStatusEntry entry)
        {
            ArgumentNullException.ThrowIfNull(entry);
            return entry.Status is GitFileStatus.NewInIndex or GitFileStatus.ModifiedInIndex or GitFileStatus.DeletedFromIndex
                or GitFileStatus.RenamedInIndex or GitFileStatus.TypeChangeInIndex;
        }

        /// <summary>
        /// Git knows the file: it is neither new and untracked, nor ignored, nor gone.
        /// </summary>
        public static bool IsTracked(this FileStatusEntry entry)
        {
            ArgumentNullException.ThrowIfNull(entry);
            return entry.Status is not (GitFileStatus.NewInWorkdir or GitFileStatus.Ignored or GitFileStatus.Nonexistent);
        }

        /// <summary>
        /// A change in the working tree that is not in the index yet.
        /// </summary>
        public static bool IsUnstaged(this FileStatusEntry entry)
        {
            ArgumentNullException.ThrowIfNull(entry);
            return entry.Status is GitFileStatus.NewInWorkdir or GitFileStatus.ModifiedInWorkdir or GitFileStatus.DeletedFromWorkdir
                or GitFileStatus.RenamedInWorkdir or GitFileStatus.TypeChangeInWorkdir;
        }
    }
}
