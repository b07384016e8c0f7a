/*
 * Drives the open menu. Browse asks the user for runbook files and passes them to the document
 * manager to open. Details shows the recent-file list created by the view-model factory, and
 * Dispose releases that list.
 */
using System.Reactive;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class OpenMenuViewModel : ReactiveObject
{
    private readonly IDialogService _dialogService;
    private readonly IDocumentManager _documentManager;

    public OpenMenuViewModel(IDialogService dialogService, IDocumentManager documentManager, IViewModelFactory viewModelFactory)
    {
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _documentManager = EnsureThat.Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
        EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        Details = viewModelFactory.RecentFileListViewModel();
        Browse = ReactiveCommand.CreateFromTask(OnOpenRunbook);
    }

    public ReactiveCommand<Unit, Unit> Browse { get; }

    public RecentFileListViewModel Details { get; }

    public void Dispose()
    {
        Details.Dispose();
    }

    private async Task OnOpenRunbook()
    {
        try
        {
            // All selected paths go to OpenRunbooksAsync in one call. A RunbookStudioException
            // from the dialog or from opening is shown with a fixed prefix, and any other
            // exception propagates to the command.
            var filePaths = _dialogService.ShowOpenRunbookFileDialog();
            await _documentManager.OpenRunbooksAsync(filePaths);
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError($"Failed to open runbook. {ex.Message}");
        }
    }
}
