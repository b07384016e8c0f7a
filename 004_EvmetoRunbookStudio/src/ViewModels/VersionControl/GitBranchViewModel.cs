/*
 * Presents one Git branch as a tree node and exposes its branch operations as ReactiveUI commands
 * that a context menu can bind to. The constructor builds every command once. Commands meant only
 * for the checked-out branch, or only for other branches, are gated by a head flag read at
 * construction. UpdateContextMenu then picks which commands to show, and each handler passes the
 * Git work to the team service or to a dialog. Results are reported through the base class's
 * status, warning and error helpers, and handlers that change the working tree reload tracked
 * documents afterwards.
 */
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using GitCommit = Evmeto.RunbookStudio.Models.Team.GitCommit;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitBranchViewModel : TreeNodeViewModel
{
    private readonly IDialogService _dialogService;
    private readonly IDocumentManager _documentManager;
    private readonly GitBranch _gitBranch;
    private readonly ITeamService _teamService;

    public GitBranchViewModel(GitBranch branch,
                              IDialogService dialogService,
                              IDocumentManager documentManager,
                              IMessageService messageService,
                              ITeamService teamService)
        : base(branch.FriendlyName, messageService)
    {
        _gitBranch = Ensure.Any.IsNotNull(branch);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _documentManager = Ensure.Any.IsNotNull(documentManager);
        _teamService = Ensure.Any.IsNotNull(teamService);

        // Observable.Return emits the head flag once and completes, so gated commands keep the
        // enablement they had when this node was built even if the head later moves.
        IObservable<bool> isHeadObservable = Observable.Return(branch.IsHead);
        IObservable<bool> isNotHeadObservable = isHeadObservable.SelectInverse();

        Branch = ReactiveCommand.Create(OnBranch);
        // Checkout, Delete, Merge and Rename share the non-head gate; HardReset alone uses the
        // head gate.
        Checkout = ReactiveCommand.Create(OnCheckout, isNotHeadObservable);
        CopyCommitIdToClipboard = ReactiveCommand.Create(() =>
        {
            messageService.CopyTextToClipboard(branch.Tip);
        });
        CopyNameToClipboard = ReactiveCommand.Create(() =>
        {
            messageService.CopyTextToClipboard(branch.FriendlyName);
        });
        CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);
        CreateTag = ReactiveCommand.Create(OnCreateTag);
        Delete = ReactiveCommand.Create(OnDelete, isNotHeadObservable);
        HardReset = ReactiveCommand.Create(OnHardReset, isHeadObservable);

        Merge = ReactiveCommand.CreateFromTask(OnMerge, isNotHeadObservable);
        Rename = ReactiveCommand.Create(OnRename, isNotHeadObservable);

        Revert = ReactiveCommand.Create(OnRevert);
        Discard = ReactiveCommand.CreateFromTask(OnDiscard);
        // Only Discard subscribes to ThrownExceptions because OnDiscard has no try/catch, while
        // the other handlers catch their own exceptions.
        Discard.ThrownExceptions.Subscribe(ShowError);

        Push = ReactiveCommand.CreateFromTask(OnPushAsync);
        // Pull is enabled only if the branch was tracking a remote when the node was created.
        Pull = ReactiveCommand.CreateFromTask(OnPullAsync, Observable.Return(_gitBranch.IsTracking));

        SetUpstream = ReactiveCommand.Create(OnSetUpstream);
    }

    /// <summary>
    /// These pass the model's nullable counts straight through, so null stays distinct from zero.
    /// </summary>
    public int? AheadBy => _gitBranch.AheadBy;
    public int? BehindBy => _gitBranch.BehindBy;

    public ReactiveCommand<Unit, Unit> Branch { get; }
    public ReactiveCommand<Unit, Unit> Checkout { get; }
    public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }
    public ReactiveCommand<Unit, Unit> CopyNameToClipboard { get; }
    public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }
    public ReactiveCommand<Unit, Unit> CreateTag { get; }
    public ReactiveCommand<Unit, Unit> Delete { get; }
    public ReactiveCommand<Unit, Unit> Discard { get; }
    public ReactiveCommand<Unit, Unit> HardReset { get; }
    public ReactiveCommand<Unit, Unit> Merge { get; }
    public ReactiveCommand<Unit, Unit> Pull { get; }
    public ReactiveCommand<Unit, Unit> Push { get; }
    public ReactiveCommand<Unit, Unit> Rename { get; }
    public ReactiveCommand<Unit, Unit> Revert { get; }
    public ReactiveCommand<Unit, Unit> SetUpstream { get; }

    public string TrackedBranchFriendlyName => _gitBranch.TrackedBranchFriendlyName;
    public bool IsHead => _gitBranch.IsHead;
    public string CanonicalName => _gitBranch.CanonicalName;

    /// <summary>
    /// Clears and rebuilds the whole menu on every call, so it reflects the current head and
    /// divergence each time it opens. Item order is push/pull, set upstream, a head or non-head
    /// group, copy items, then tag items.
    /// </summary>
    public void UpdateContextMenu(XamContextMenu contextMenu)
    {
        ArgumentNullException.ThrowIfNull(contextMenu, nameof(contextMenu));

        contextMenu.Items.Clear();

        // Both arms add Push and add Pull only for the head branch; they differ only in label
        // wording, which depends on whether the remote name is empty.
        if (string.IsNullOrEmpty(_gitBranch.RemoteName))
        {
            contextMenu.AddMenuItem($"Push {_gitBranch.RemoteName}", Push);

            if (IsHead)
            {
                contextMenu.AddMenuItem($"Pull {_gitBranch.RemoteName}", Pull);
            }
        }
        else
        {
            contextMenu.AddMenuItem($"Push to {_gitBranch.RemoteName}", Push);

            if (IsHead)
            {
                contextMenu.AddMenuItem($"Pull from {_gitBranch.RemoteName}", Pull);
            }
        }

        contextMenu.AddMenuItem("Set upstream", SetUpstream);

        if (IsHead)
        {
            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Create branch here", Branch);
            contextMenu.AddMenuItem("Discard changes", Discard);
            contextMenu.AddMenuItem("Revert", Revert);
        }
        else
        {
            contextMenu.AddSeparator();

            // Divergence is computed against the current head when the menu opens, not cached from
            // construction.
            GitBranch head = _teamService.Branches.Head;
            GitHistoryDivergence divergence = _teamService.Branches.CalculateDivergence(_gitBranch, head);

            // Merge is offered only when this branch is ahead of head: an AheadBy of 2 shows the
            // item, while 0 hides it along with its separator.
            if (0 < divergence.AheadBy)
            {
                contextMenu.AddMenuItem($"Merge {Name} into {head}", Merge);
                contextMenu.AddSeparator();
            }

            contextMenu.AddMenuItem($"Checkout {Name}", Checkout);
            contextMenu.AddMenuItem($"Create branch here", Branch);
            contextMenu.AddSeparator();

            contextMenu.AddMenuItem($"Rename {Name}", Rename);
            contextMenu.AddMenuItem($"Delete {Name}", Delete);
            contextMenu.AddMenuItem("Revert", Revert);
        }

        // common items
        contextMenu.AddSeparator();
        contextMenu.AddMenuItem($"Copy branch name to clipboard", CopyNameToClipboard);
        contextMenu.AddMenuItem($"Copy commit ID to clipboard", CopyCommitIdToClipboard);
        contextMenu.AddSeparator();

        contextMenu.AddMenuItem($"Create tag here", CreateTag);
        contextMenu.AddMenuItem($"Create annotated tag here", CreateAnnotatedTag);
    }

    private void OnBranch()
    {
        _dialogService.ShowAddBranchDialog(_gitBranch);
    }

    /// <summary>
    /// Unlike the other handlers, this one catches every exception type, not just
    /// VersionControlException.
    /// </summary>
    private void OnCheckout()
    {
        try
        {
            _teamService.Branches.Checkout(_gitBranch);
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private void OnCreateAnnotatedTag()
    {
        // The dialog returns an empty Optional when nothing was created, and then no message is
        // shown.
        Optional<GitTag> tag = _dialogService.ShowAddAnnotatedTagDialog(_gitBranch.Tip);

        if (tag.HasValue)
        {
            ShowStatusMessage($"Added tag '{tag}'");
        }
    }

    private void OnCreateTag()
    {
        Optional<GitTag> tag = _dialogService.ShowAddTagDialog(_gitBranch.Tip);

        if (tag.HasValue)
        {
            ShowStatusMessage($"Created tag '{tag}'");
        }
    }

    private void OnDelete()
    {
        string message = $"Are you sure you want to delete the branch '{Name}'?";

        // Only a No result aborts, and the delete runs only after the prompt.
        if (ShowYesOrNo(message) == System.Windows.MessageBoxResult.No)
        {
            return;
        }

        try
        {
            _teamService.Branches.Delete(_gitBranch);
            ShowStatusMessage($"Deleted branch {Name} successfully.");
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnDiscard()
    {
        if (ShowYesOrNo("Are you sure you want to discard all changes?") == System.Windows.MessageBoxResult.No)
        {
            return;
        }

        // Discarding must come before the reload so open editors pick up the restored file
        // contents.
        _teamService.Changes.DiscardAllChanges();
        await _documentManager.ReloadAllTrackedDocumentsAsync();
    }

    private void OnHardReset()
    {
        // A failed reset is reported and leaves documents untouched, since no reload happens here.
        if (ShowYesOrNo("Are you sure you want to discard all current file changes?") == System.Windows.MessageBoxResult.No)
        {
            return;
        }

        try
        {
            _teamService.Reset(ResetMode.Hard);
            ShowStatusMessage($"Hard reset successful");
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnMerge()
    {
        try
        {
            // Head is read before merging so the conflict warning names the branch that was
            // checked out when the merge began.
            GitBranch head = _teamService.Branches.Head;

            switch (_teamService.Merge(_gitBranch))
            {
                case GitMergeStatus.Conflicts:
                    ShowWarning($"There were conflicts merging {Name} into {head} that must be resolved manually.");
                    // On conflicts, no documents are reloaded; the conflicts pane is brought
                    // forward instead.
                    MessageService.ActivateMergeConflictsPane();
                    break;

                case GitMergeStatus.UpToDate:
                    ShowStatusMessage("Already up to date.");
                    break;

                case GitMergeStatus.FastForward:
                case GitMergeStatus.NonFastForward:
                    ShowStatusMessage("Merged successfully");
                    // Only merges that changed the tree trigger a reload, and any other status
                    // falls through with no message.
                    await _documentManager.ReloadAllTrackedDocumentsAsync();
                    break;
            }
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnPullAsync()
    {
        try
        {
            // If the tracked branch name is set and still resolves, this branch is used as is;
            // otherwise the upstream dialog is shown, and cancelling it gives null.
            GitBranch? trackedBranch = _gitBranch.TrackedBranchCanonicalName is { Length: > 0 } trackedBranchCanonicalName
                                           && _teamService.Branches.Lookup(trackedBranchCanonicalName).HasValue
                                           ? _gitBranch
                                           : _dialogService.ShowSetUpstreamBranchDialog(_gitBranch).ValueOrDefault();

            if (trackedBranch is null)
            {
                return;
            }

            // PullAsync takes no branch, so the chosen branch only gates the pull and supplies
            // names for the conflict warning.
            MergeResult result = await _teamService.PullAsync();

            switch (result?.Status)
            {
                case GitMergeStatus.FastForward:
                case GitMergeStatus.NonFastForward:
                    ShowStatusMessage("Pulled successfully");
                    await _documentManager.ReloadAllTrackedDocumentsAsync();
                    break;

                case GitMergeStatus.UpToDate:
                // A null result is reported the same as an up-to-date pull.
                case null:
                    ShowStatusMessage("Already up to date.");
                    break;

                case GitMergeStatus.Conflicts:
                    // Unlike OnMerge, conflicts here show a warning without opening the conflicts
                    // pane or reloading documents.
                    ShowWarning($"There were conflicts merging {trackedBranch.TrackedBranchFriendlyName} into {trackedBranch} that must be resolved manually.");
                    break;
            }
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private async Task OnPushAsync()
    {
        try
        {
            // A null BehindBy fails this test, so a branch with no counts goes on to a normal
            // push. A value of 3 opens the force-push dialog and stops the normal push.
            if (_gitBranch.BehindBy > 0)
            {
                _dialogService.ShowForcePushDialog(_gitBranch);
                return;
            }

            // Same upstream resolution as in OnPullAsync; the resolved branch supplies the remote
            // name and is the branch pushed.
            GitBranch? branch = _gitBranch.TrackedBranchCanonicalName is { Length: > 0 } trackedBranchCanonicalName
                                && _teamService.Branches.Lookup(trackedBranchCanonicalName).HasValue
                                    ? _gitBranch
                                    : _dialogService.ShowSetUpstreamBranchDialog(_gitBranch).ValueOrDefault();

            if (branch is null)
            {
                return;
            }

            // The using block disposes the overlay even when PushAsync throws, so the busy
            // indicator clears before the error is shown.
            using (ShowBusyOverlay($"Pushing {Name} to {branch.RemoteName}"))
            {
                await _teamService.PushAsync(branch);
                ShowStatusMessage($"Pushed {Name} successfully.");
            }
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private void OnRename()
    {
        // Renaming happens inside the dialog; an empty result means it was cancelled, and nothing
        // is reported.
        Optional<GitBranch> branch = _dialogService.ShowRenameBranchDialog(_gitBranch);

        if (branch.HasValue)
        {
            ShowStatusMessage($"Renamed {Name} to {branch.Value}");
        }
    }

    private void OnRevert()
    {
        // Reverts the branch tip commit. A tip that cannot be resolved is reported as an error
        // without calling Revert.
        Optional<GitCommit> commit = _teamService.GetCommit(_gitBranch.Tip);

        if (!commit.HasValue)
        {
            ShowError($"Failed to find commit for branch {Name}");
            return;
        }

        try
        {
            _teamService.Revert(commit.Value);
            ShowStatusMessage($"Reverted {Name} successfully.");
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private void OnSetUpstream()
    {
        // The chosen upstream is set inside the dialog, and this handler ignores the returned
        // value.
        _dialogService.ShowSetUpstreamBranchDialog(_gitBranch).ValueOrDefault();
    }
}
