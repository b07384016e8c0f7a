using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
	/// Provides an interface for a dialog which returns no explicit value.
	/// </summary>
    public interface IDialogViewModel : System.IDisposable
    {
        /// <summary>
        /// Gets the dialog result from the view model.
        /// </summary>
        bool? DialogResult { get; }
    }

    /// <summary>
    /// Provides an interface for a dialog which return a strongly typed value.
    /// </summary>
    public interface IDialogViewModel<TResult> : IDialogViewModel
    {
        /// <summary>
        /// Gets the resulting dialog item.
        /// </summary>
        Optional<TResult> Value { get; }
    }
}
