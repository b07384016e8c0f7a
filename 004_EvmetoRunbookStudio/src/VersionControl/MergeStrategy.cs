namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the behavior for merges.
    /// </summary>
    public enum MergeStrategy
    {
        /// <summary>
        /// The default behavior.
        /// </summary>
        Default,

        /// <summary>
        /// Fail when non-fastforward.
        /// </summary>
        FastForwardOnly,

        /// <summary>
        /// Don't allow fast-forward.
        /// </summary>
        NoFastForward
    }
}
