namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the exit codes from cherry picking a commit.
    /// </summary>
    public enum GitCherryPickStatus
    {
        /// <summary>
        /// The change from the commit has been cherry-picked.
        /// </summary>
        CherryPicked,

        /// <summary>
        /// The commit cherry-picked cleanly, but there is uncommitted conflict data in the index/working directory.
        /// </summary>
        Conflicts
    }
}
