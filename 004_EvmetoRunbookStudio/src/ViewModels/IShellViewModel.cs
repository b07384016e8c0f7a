using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface for interacting with the shell window.
    /// </summary>
    public interface IShellViewModel : System.IDisposable
    {
        /// <summary>
        /// Gets or sets the status message shown while the shell is processing.
        /// </summary>
        string BusyStatus { get; set; }

        /// <summary>
        /// Gets the collection of workspaces.
        /// </summary>
        ReadOnlyObservableCollection<IDocumentViewModel> Documents { get; }

        /// <summary>
        /// Gets a value indicating whether the shell is currently processing.
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Activate the repository changes dock pane.
        /// </summary>
        void ActivateActiveRepositoryPane();

        /// <summary>
        /// Activate the file changes dock pane.
        /// </summary>
        void ActivateFileChangesPane();

        /// <summary>
        /// Activate the conflict resolution pane.
        /// </summary>
        void ActivateMergeConflictPane();

        /// <summary>
        /// Shows the given screen as the current task screen. RefreshTaskScreen activates whichever
        /// screen was last passed here.
        /// </summary>
        void ActivateTaskScreen(IRunbookStudioScreen viewModel);

        /// <summary>
        /// Activates the current task screen.
        /// </summary>
        void RefreshTaskScreen();
    }
}
