namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A file in conflict after a merge: the common ancestor's, our and their version.
    /// </summary>
    public sealed class GitConflict
    {
        public GitConflict(GitIndexEntry ancestor, GitIndexEntry? ours, GitIndexEntry? theirs)
        {
            Ancestor = ancestor;
            Ours = ours;
            Theirs = theirs;
        }

        public GitIndexEntry Ancestor { get; }

        public GitIndexEntry? Ours { get; }

        public GitIndexEntry? Theirs { get; }
    }
}
