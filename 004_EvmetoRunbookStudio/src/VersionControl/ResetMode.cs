namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the reset behaviors.
    /// </summary>
    public enum ResetMode
    {
        /// <summary>
        /// Completely discard any changes, both staged and unstaged.
        /// </summary>
        Hard,

        /// <summary>
        /// Reset the current head and the index to the specified commit, keeping the working directory.
        /// </summary>
        Mixed,

        /// <summary>
        /// Reset the current head to the specified commit, keeping the index and the working directory.
        /// </summary>
        Soft
    }
}
