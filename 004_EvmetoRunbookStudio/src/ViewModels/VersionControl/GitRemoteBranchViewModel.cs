/*
 * Tree node for one Git branch that exposes commands to check it out, branch from it, tag its tip,
 * delete, merge, revert and copy its name or tip. Each command delegates to the team service or
 * dialog service and reports through the base class message helpers. `UpdateContextMenu` rebuilds
 * a context menu from these commands on demand. It offers a merge entry only when the branch is
 * ahead of the current head. The branch is fixed at construction and never changes.
 */
using System.Reactive;
using System.Windows;

using EnsureThat;

using Infragistics.Controls.Menus;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitRemoteBranchViewModel : TreeNodeViewModel
{
    public GitRemoteBranchViewModel(GitBranch branch,
                                    IDialogService dialogService,
                                    IMessageService messageService,
                                    ITeamService teamService)
        : base(branch.FriendlyName, messageService)
    {
        _gitBranch     = Ensure.Any.IsNotNull(branch);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _teamService   = Ensure.Any.IsNotNull(teamService);

        // Exceptions escaping `Branch`, `Checkout` or `Revert` reach `ShowError` through these
        // subscriptions. The other commands handle version-control errors inside their handlers or
        // not at all.
        Branch = ReactiveCommand.Create(OnBranch);
        Branch.ThrownExceptions.Subscribe(ShowError);

        Checkout = ReactiveCommand.Create(OnCheckout);
        Checkout.ThrownExceptions.Subscribe(ShowError);

        // The branch `Tip` is what gets copied as the commit ID.
        CopyCommitIdToClipboard = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.Tip));
        CopyNameToClipboard     = ReactiveCommand.Create(() => messageService.CopyTextToClipboard(branch.FriendlyName));

        CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);
        CreateTag          = ReactiveCommand.Create(OnCreateTag);

        // Created from a task because the deletion runs off the calling thread.
        Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);

        Merge = ReactiveCommand.Create(OnMerge);

        Revert = ReactiveCommand.Create(OnRevert);
        Revert.ThrownExceptions.Subscribe(ShowError);
    }

    public ReactiveCommand<Unit, Unit> Branch { get; }

    public string CanonicalName => _gitBranch.CanonicalName;

    public ReactiveCommand<Unit, Unit> Checkout { get; }

    public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }

    public ReactiveCommand<Unit, Unit> CopyNameToClipboard { get; }

    public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }

    public ReactiveCommand<Unit, Unit> CreateTag { get; }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    public ReactiveCommand<Unit, Unit> Merge { get; }

    public ReactiveCommand<Unit, Unit> Revert { get; }

    public string TrackedBranchFriendlyName => _gitBranch.TrackedBranchFriendlyName;

    public void UpdateContextMenu(XamContextMenu contextMenu)
    {
        ArgumentNullException.ThrowIfNull(contextMenu, nameof(contextMenu));

        // Clearing first means the menu reflects the head branch as it is at the moment the menu
        // is rebuilt, not a cached state.
        contextMenu.Items.Clear();

        contextMenu.AddSeparator();

        GitBranch head = _teamService.Branches.Head;

        // With no head branch, the merge entry and its separator are omitted entirely.
        if (head is not null)
        {
            GitHistoryDivergence divergence = _teamService.Branches.CalculateDivergence(_gitBranch, head);

            // Example: an `AheadBy` of 2 adds "Merge X into HEAD" plus a separator; 0 adds
            // nothing.
            if (0 < divergence.AheadBy)
            {
                contextMenu.AddMenuItem($"Merge {Name} into {head}", Merge);
                contextMenu.AddSeparator();
            }
        }

        contextMenu.AddMenuItem("Checkout " + Name, Checkout);
        contextMenu.AddMenuItem("Create branch here", Branch);
        contextMenu.AddSeparator();

        contextMenu.AddMenuItem("Delete " + Name, Delete);
        contextMenu.AddMenuItem("Revert", Revert);
        contextMenu.AddSeparator();

        contextMenu.AddMenuItem("Copy branch name to clipboard", CopyNameToClipboard);
        contextMenu.AddMenuItem("Copy commit ID to clipboard", CopyCommitIdToClipboard);
        contextMenu.AddSeparator();

        contextMenu.AddMenuItem("Create tag here", CreateTag);
        contextMenu.AddMenuItem("Create annotated tag here", CreateAnnotatedTag);
    }

    private void OnBranch()
    {
        _dialogService.ShowAddBranchDialog(_gitBranch);
    }

    private void OnCheckout()
    {
        try
        {
            _teamService.Branches.Checkout(_gitBranch);
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private void OnCreateAnnotatedTag()
    {
        // A result without a value shows no status message; a value is echoed in the status bar.
        var tag = _dialogService.ShowAddAnnotatedTagDialog(_gitBranch.Tip);

        if (tag.HasValue)
        {
            ShowStatusMessage($"Added tag '{tag}'");
        }
    }

    private void OnCreateTag()
    {
        var tag = _dialogService.ShowAddTagDialog(_gitBranch.Tip);

        if (tag.HasValue)
        {
            ShowStatusMessage($"Created tag '{tag}'");
        }
    }

    private async Task OnDeleteAsync()
    {
        string message = "Are you sure you want to delete the branch '" + Name + "'?";

        // Only an explicit `No` cancels; any other dialog result goes ahead with the deletion.
        if (ShowYesOrNo(message) is MessageBoxResult.No)
        {
            return;
        }

        try
        {
            // The status message runs after the await, so it appears only when the deletion
            // completed without throwing.
            await Task.Run(() => _teamService.Branches.Delete(_gitBranch));
            ShowStatusMessage("Deleted branch " + Name + " successfully.");
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private void OnMerge()
    {
        try
        {
            // Head is read before merging so the conflict warning names the branch that received
            // the merge.
            GitBranch head = _teamService.Branches.Head;

            // Every status other than `Conflicts` is reported as success.
            if (_teamService.Merge(_gitBranch) is GitMergeStatus.Conflicts)
            {
                ShowWarning($"There were conflicts merging {Name} into {head} that must be resolved manually.");
            }
            else
            {
                ShowStatusMessage("Merged " + Name + " int HEAD successfully");
            }
        }
        catch (VersionControlException ex)
        {
            ShowError(ex);
        }
    }

    private void OnRevert()
    {
        // The tip commit is looked up first; if none is found, an error is shown and nothing is
        // reverted. A failing `Revert` call is not caught here and reaches `ShowError` through
        // `ThrownExceptions`.
        var commit = _teamService.GetCommit(_gitBranch.Tip);

        if (commit.HasValue)
        {
            _teamService.Revert(commit.Value);
            ShowStatusMessage("Reverted " + Name + " successfully.");
        }
        else
        {
            ShowError("Failed to find commit for branch " + Name);
        }
    }

    private readonly IDialogService _dialogService;
    private readonly GitBranch      _gitBranch;
    private readonly ITeamService   _teamService;
}
