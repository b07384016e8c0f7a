/*
 * Read-only view over one commit and the changes it holds, exposing commit fields and lists of
 * changes filtered by change kind.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl;

public sealed class GitCommitDetails
{
    private readonly GitCommit _commit;
    private readonly List<GitChangeEntry> _changes;

    public GitCommitDetails(
        GitCommit commit,
        IEnumerable<GitChangeEntry> changes)
    {
        _commit = commit;
        // ToList copies the sequence once, so later changes to the caller's source do not show up
        // here and the input is enumerated only once.
        _changes = changes.ToList();
    }

    public IEnumerable<GitChangeEntry> Added => GetChangesOfKind(GitChangeKind.Added);

    public int ChangeCount => _changes.Count;

    public IEnumerable<GitChangeEntry> Changes => _changes;

    public string CommitId => _commit.Id;

    public string CommittedBy => _commit.CommittedBy;

    public DateTimeOffset CommittedOn => _commit.CommittedOn;

    public IEnumerable<GitChangeEntry> Conflicted => GetChangesOfKind(GitChangeKind.Conflicted);

    public IEnumerable<GitChangeEntry> Copied => GetChangesOfKind(GitChangeKind.Copied);

    public IEnumerable<GitChangeEntry> Deleted => GetChangesOfKind(GitChangeKind.Deleted);

    public IEnumerable<GitChangeEntry> Modified => GetChangesOfKind(GitChangeKind.Modified);

    public IEnumerable<GitChangeEntry> Renamed => GetChangesOfKind(GitChangeKind.Renamed);

    public string ShortMessage => _commit.ShortMessage;

    public IEnumerable<GitChangeEntry> TypeChanged => GetChangesOfKind(GitChangeKind.TypeChanged);

    /// <summary>
    /// Every kind property calls this, and the result is a lazy Where over the stored list, so it
    /// is filtered again on each enumeration; a kind with no entries yields an empty sequence, not
    /// null.
    /// </summary>
    private IEnumerable<GitChangeEntry> GetChangesOfKind(GitChangeKind kind)
    {
        return _changes.Where(x => x.Status == kind);
    }
}
