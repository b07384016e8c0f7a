namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A commit as read from Git. Id is the full SHA; ParentId is the first parent's SHA, null for
    /// the first commit.
    /// </summary>
    public sealed class GitCommit
    {
        public string CommittedBy { get; set; } = string.Empty;

        public DateTimeOffset CommittedOn { get; set; }

        public string CommitterEmail { get; set; } = string.Empty;

        public string Id { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public string? ParentId { get; set; }

        public string ShortMessage { get; set; } = string.Empty;
    }
}
