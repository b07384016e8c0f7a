/*
 * Immutable pairing of a commit with the status of the merge that produced it.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl;

public sealed class MergeResult
{
    public MergeResult(
        GitCommit commit,
        GitMergeStatus status)
    {
        Commit = commit;
        Status = status;
    }

    public GitCommit Commit { get; }

    public GitMergeStatus Status { get; }

    /// <summary>
    /// Formats as the commit's own text followed by the status in parentheses.
    /// </summary>
    public override string ToString()
    {
        return $"{Commit} ({Status})";
    }
}
