namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the exit codes from merging.
    /// </summary>
    public enum GitMergeStatus
    {
        /// <summary>
        /// The merge completed successfully, but there are pre-existing conflicts.
        /// </summary>
        Conflicts,

        /// <summary>
        /// A fast-forward merge (no merge commit required).
        /// </summary>
        FastForward,

        /// <summary>
        /// A non-fast-forward merge (a merge commit is required).
        /// </summary>
        NonFastForward,

        /// <summary>
        /// The merged commit is reachable from HEAD, so nothing has been merged.
        /// </summary>
        UpToDate
    }
}
