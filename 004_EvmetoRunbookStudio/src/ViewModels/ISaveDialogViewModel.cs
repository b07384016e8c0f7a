using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface for a dialog which can be saved.
    /// </summary>
    public interface ISaveDialogViewModel : IDialogViewModel
    {
        /// <summary>
        /// Save and close the dialog.
        /// </summary>
        ReactiveCommand<Unit, Unit> SaveAndClose { get; }
    }
}
