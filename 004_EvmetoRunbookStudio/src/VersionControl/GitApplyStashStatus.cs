namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the exit codes from applying a stash.
    /// </summary>
    public enum GitApplyStashStatus
    {
        /// <summary>
        /// The stash was applied.
        /// </summary>
        Applied = 0,

        /// <summary>
        /// The stash was applied and it conflicted with other uncommitted changes.
        /// </summary>
        Conflicts = 1,

        /// <summary>
        /// The index no longer points to a stash.
        /// </summary>
        NotFound = 2,

        /// <summary>
        /// The stash was not applied because there were uncommitted changes which would be overwritten.
        /// </summary>
        UncommittedChanges = 3
    }
}
