/*
 * Represents one tag in the tree and the actions on it: create a branch from it, copy its name,
 * delete it locally, from one remote or from all remotes, and push it to one or all remotes.
 * RefreshMenu rebuilds the Infragistics context menu on each call, shaping it by how many remotes
 * the team service lists. Every delete asks for Yes/No confirmation first. Each handler reports
 * success in the status bar and turns a VersionControlException into an error message; other
 * exception types are not caught here.
 */
using EnsureThat;

using Infragistics.Controls.Menus;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitTagViewModel : TreeNodeViewModel
{
    private readonly IDialogService _dialogService;
    private readonly ITeamService _teamService;
    private readonly GitTag _tag;

    public GitTagViewModel(
            GitTag tag
          , IDialogService dialogService
          , IMessageService messageService
          , ITeamService teamService
          )
       : base(tag.FriendlyName, messageService)
    {
        _tag = Ensure.Any.IsNotNull(tag, nameof(tag));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

        Branch = ReactiveCommand.Create(OnBranch);

        // Copies Name, the friendly name passed to the base constructor, not CanonicalName.
        CopyToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(Name));

        DeleteLocal = ReactiveCommand.CreateFromTask(OnDeleteLocally);
        DeleteFromRemote = ReactiveCommand.CreateFromTask<GitRemote>(OnDeleteFromRemote);
        DeleteFromAllRemotes = ReactiveCommand.CreateFromTask(OnDeleteFromAllRemotes);

        PushToRemote = ReactiveCommand.CreateFromTask<GitRemote>(OnPushToRemote);
        PushToAllRemotes = ReactiveCommand.CreateFromTask(OnPushToAllRemotes);
    }
    public ReactiveCommand<Unit, Unit> Branch { get; }
    public string CanonicalName => _tag.CanonicalName;
    public ReactiveCommand<Unit, Unit> CopyToClipboard { get; }
    public ReactiveCommand<Unit, Unit> DeleteFromAllRemotes { get; }
    public ReactiveCommand<GitRemote, Unit> DeleteFromRemote { get; }
    public ReactiveCommand<Unit, Unit> DeleteLocal { get; }
    public bool IsAnnotated => _tag.IsAnnotated;
    public ReactiveCommand<Unit, Unit> PushToAllRemotes { get; }
    public ReactiveCommand<GitRemote, Unit> PushToRemote { get; }

    /// <summary>
    /// Opens the dialog that creates a branch from this tag; the outcome is left to the dialog
    /// service.
    /// </summary>
    public void OnBranch()
    {
        _dialogService.ShowAddBranchFromTagDialog(_tag);
    }

    public void RefreshMenu(XamContextMenu contextMenu)
    {
        ArgumentNullException.ThrowIfNull(contextMenu);

        // Clearing first stops items from earlier calls piling up in the same menu.
        contextMenu.Clear();

        var remotes = _teamService.Remotes.ListItems().ToList();
        var remoteCount = remotes.Count;

        // With no remotes, no push entries appear. With one remote, a single direct item passes
        // that remote as the command parameter. With more, a submenu lists each remote plus an
        // all-remotes item, so two remotes give three entries.
        if (remoteCount == 1)
        {
            var remote = remotes.First();
            contextMenu.AddMenuItem($"Push {Name} to {remote.Name}", PushToRemote, remote);
        }
        else if (remoteCount > 1)
        {
            var push = contextMenu.AddMenuItem("Push tag to remote");

            foreach (var remote in remotes)
            {
                push.AddMenuItem($"Push {Name} to {remote.Name}", PushToRemote, remote);
            }

            push.AddMenuItem($"Push {Name} to all remotes", PushToAllRemotes);
        }

        contextMenu.AddSeparator().AddMenuItem("Create branch here", Branch);

        contextMenu.AddSeparator().AddMenuItem($"Delete {Name} locally", DeleteLocal);

        // Remote delete entries follow the same shape as the push entries and come after the local
        // delete, which is always present.
        if (remoteCount == 1)
        {
            var remote = remotes.First();
            contextMenu.AddMenuItem($"Delete {Name} from {remote.Name}", DeleteFromRemote, remote);
        }

        if (remoteCount > 1)
        {
            var deleteFromRemote = contextMenu.AddMenuItem("Delete tag from remote");

            foreach (var remote in remotes)
            {
                deleteFromRemote.AddMenuItem($"Delete {Name} from {remote.Name}", DeleteFromRemote, remote);
            }

            deleteFromRemote.AddMenuItem($"Delete {Name} from all remotes", DeleteFromAllRemotes);
        }

        contextMenu.AddSeparator().AddMenuItem($"Copy tag name to clipboard", CopyToClipboard);
    }

    /// <summary>
    /// The string form is the canonical name, not the display name.
    /// </summary>
    public override string ToString()
    {
        return CanonicalName;
    }

    private async Task OnDeleteFromAllRemotes()
    {
        var confirmationString = $"Do you really want to remove the tag {Name} from all remotes?";
        if (ShowYesOrNo(confirmationString) == System.Windows.MessageBoxResult.No)
        {
            return;
        }

        try
        {
            await _teamService.Tags.DeleteFromAllRemotesAsync(_tag);

            ShowStatusMessage($"Removed {Name} from all remotes");
        }
        catch (Evmeto.RunbookStudio.VersionControl.VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    /// <summary>
    /// The remote comes from the command parameter attached to the menu item in RefreshMenu.
    /// </summary>
    private async Task OnDeleteFromRemote(GitRemote remote)
    {
        try
        {
            var confirmationString = $"Do you really want to remove the tag {Name} from {remote}?";
            if (ShowYesOrNo(confirmationString) == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            await _teamService.Tags.DeleteFromRemoteAsync(remote, _tag);

            ShowStatusMessage($"Removed {Name} from {remote}");
        }
        catch (Evmeto.RunbookStudio.VersionControl.VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnDeleteLocally()
    {
        try
        {
            var confirmationString = $"Do you really want to remove the tag {Name} locally?";
            if (ShowYesOrNo(confirmationString) == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // The local delete happens before the second question, so answering No there leaves
            // the tag deleted locally and only skips the remotes.
            _teamService.Tags.Delete(_tag);

            ShowStatusMessage($"Removed tag {Name} locally");

            var remoteConfirmation = $"Would you like to remove the tag {Name} from your remotes?";
            if (ShowYesOrNo(remoteConfirmation) == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // Remote deletion reuses DeleteFromAllRemotesAsync with no further confirmation. A
            // VersionControlException here still leaves the local deletion in place.
            await _teamService.Tags.DeleteFromAllRemotesAsync(_tag);

            ShowStatusMessage($"Removed tag {Name} from all remotes.");
        }
        catch (Evmeto.RunbookStudio.VersionControl.VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnPushToAllRemotes()
    {
        try
        {
            var remotes = _teamService.Remotes.ListItems();

            // Remotes are pushed one at a time in listing order. An exception stops the loop, so
            // remotes already pushed keep the tag and later ones are not attempted.
            foreach (var remote in remotes)
            {
                await _teamService.Tags.PushToRemoteAsync(remote, _tag);

                ShowStatusMessage($"Pushed {Name} to all remotes");
            }
        }
        catch (Evmeto.RunbookStudio.VersionControl.VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    /// <summary>
    /// Pushing to a single remote has no confirmation step, unlike the deletions.
    /// </summary>
    private async Task OnPushToRemote(GitRemote remote)
    {
        try
        {
            await _teamService.Tags.PushToRemoteAsync(remote, _tag);

            ShowStatusMessage($"Pushed {Name} to {remote}");
        }
        catch (Evmeto.RunbookStudio.VersionControl.VersionControlException ex)
        {
            ShowError(ex);
        }
    }
}
