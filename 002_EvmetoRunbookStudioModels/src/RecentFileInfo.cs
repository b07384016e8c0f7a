/*
 * Holds one runbook file of the recently used list, found by its file path.
 */
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A runbook file in the recently used list.
    /// </summary>
    public sealed class RecentFileInfo
    {
        /// <summary>
        /// Only FilePath is set here; Id stays 0, Name stays empty and both times stay null until
        /// assigned.
        /// </summary>
        public RecentFileInfo(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }

        public int Id { get; set; }

        public bool IsPinned { get; set; }

        public DateTimeOffset? LastModified { get; set; }

        public DateTimeOffset? LastOpened { get; set; }

        public string Name { get; set; } = string.Empty;

        public AutomationRunbookType RunbookType { get; set; }
    }
}
