/*
 * Wraps one stash as a tree node with three commands. Apply and Pop restore the stash through the
 * team service, then reload every tracked document so open runbooks match the restored files. Drop
 * asks for confirmation and then removes the stash. Apply and Pop are enabled only while no
 * changes are staged. A RunbookStudioException becomes an error message. The stash passed in is
 * held for the node's life and supplies the display name, message and canonical name.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;

using EnsureThat;

using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitStashViewModel : TreeNodeViewModel
{
    private readonly IDocumentManager _documentManager;
    private readonly CompositeDisposable _cleanUp;
    private readonly ITeamService _teamService;
    private readonly GitStash _stash;

    public GitStashViewModel(
          GitStash stash
        , IDocumentManager documentManager
        , IMessageService messageService
        , ITeamService teamService
        )
        : base(stash.FriendlyName, messageService)
    {
        _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _stash = Ensure.Any.IsNotNull(stash, nameof(stash));

        // Maps the staged-file count to a flag: a count of 0 enables Pop and Apply, and any staged
        // file, say 2, disables both.
        var canExecuteChange = _teamService.Changes
            .WhenAnyValue(x => x.StagedCount)
            .Select(x => x == 0);

        Pop = ReactiveCommand.CreateFromTask(OnPopStash, canExecuteChange);
        Apply = ReactiveCommand.CreateFromTask(OnApplyStash, canExecuteChange);
        Drop = ReactiveCommand.Create(OnDropStash);

        // Disposing this container disposes Pop and Apply when the node is disposed.
        _cleanUp = [Pop, Apply];
    }

    public ReactiveCommand<Unit, Unit> Apply { get; }
    public ReactiveCommand<Unit, Unit> Drop { get; }
    public string Message => _stash.Message;
    public ReactiveCommand<Unit, Unit> Pop { get; }
    public string CanonicalName => _stash.CanonicalName;


    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private async Task OnApplyStash()
    {
        try
        {
            // The stash is applied before the reload, so the reload reads the restored files. The
            // reload runs only if Apply does not throw.
            _teamService.Stashes.Apply(_stash);

            await _documentManager.ReloadAllTrackedDocumentsAsync(false);

            ShowStatusMessage($"Applied stash {_stash.CanonicalName}");
        }
        catch (RunbookStudioException ex)
        {
            ShowError($"Failed to apply stash {_stash.CanonicalName}. {ex.Message}");
        }
    }

    private void OnDropStash()
    {
        var confirmationString = $"Are you sure you want to remove the stash with message '{_stash.Message}'?";

        // Only an explicit No aborts; any other result goes on to the drop.
        if (ShowYesOrNo(confirmationString) == System.Windows.MessageBoxResult.No)
        {
            return;
        }

        try
        {
            _teamService.Stashes.Drop(_stash);

            ShowStatusMessage($"Droppped stash {_stash.CanonicalName}");
        }
        catch (RunbookStudioException ex)
        {
            ShowError($"Failed to drop stash {_stash.CanonicalName}. {ex.Message}");
        }

    }

    private async Task OnPopStash()
    {
        try
        {
            _teamService.Stashes.Pop(_stash);

            await _documentManager.ReloadAllTrackedDocumentsAsync(false);

            ShowStatusMessage($"Popped stash {_stash.CanonicalName}");
        }
        catch (RunbookStudioException ex)
        {
            ShowError($"Failed to pop stash {_stash.CanonicalName}. {ex.Message}");
        }
    }
}
