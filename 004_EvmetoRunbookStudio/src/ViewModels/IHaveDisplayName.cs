namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Indicates that the implementor has a display name.
    /// </summary>
    public interface IHaveDisplayName
    {
        /// <summary>
        /// Gets or Sets the display name.
        /// </summary>
        string DisplayName { get; set; }
    }
}
