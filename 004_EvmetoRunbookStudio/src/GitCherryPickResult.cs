/*
 * Pairs a commit with its cherry-pick status, rendered as the commit followed by the status in
 * parentheses.
 */
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;

public sealed class GitCherryPickResult(GitCommit commit,
                                        GitCherryPickStatus status)
{
    public GitCherryPickStatus Status { get; } = status;

    public GitCommit Commit { get; } = commit;

    public override string ToString()
    {
        return $"{Commit} ({Status})";
    }
}
