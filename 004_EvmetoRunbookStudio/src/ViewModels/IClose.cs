namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Indicates that the implementor should be notified before closing.
    /// </summary>
    public interface IClose
    {
        /// <summary>
        /// Tries to close the presenter that owns the view model in whatever manner is appropriate.
        /// </summary>
        /// <param name="dialogResult">The dialog result. For non-dialog views, this value can be null.</param>
        void TryClose(bool? dialogResult = null);
    }
}
