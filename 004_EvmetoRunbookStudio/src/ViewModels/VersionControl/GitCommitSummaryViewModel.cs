/*
 * Row model for one commit in a history list, exposing display fields plus commands for checkout,
 * cherry pick, revert, branch and tag creation, and copying the commit id. Checkout, cherry pick
 * and revert call the team service and then reload the documents the document manager tracks. A
 * VersionControlException from these is shown through the message service. The branch and tag
 * commands only open dialogs. UpdateContextMenu rebuilds a context menu from these commands on
 * each call, and Dispose releases the Revert command.
 */
using System;
using System.Globalization;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitCommitSummaryViewModel : ReactiveObject, IDisposable
{
    private readonly IDisposable _cleanUp;
    private readonly IDialogService _dialogService;
    private readonly IDocumentManager _documentManager;
    private readonly IMessageService _messageService;
    private readonly ITeamService _teamService;
    private bool _isSelected;

    public GitCommitSummaryViewModel(
        GitCommit commit,
        IDialogService dialogService,
        IDocumentManager documentManager,
        IFileService fileService,
        IMessageService messageService,
        ITeamService teamService)
    {
        Commit = EnsureThat.Ensure.Any.IsNotNull(commit);
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
        _documentManager = EnsureThat.Ensure.Any.IsNotNull(documentManager);
        _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService);
        _messageService = EnsureThat.Ensure.Any.IsNotNull(messageService);
        EnsureThat.Ensure.Any.IsNotNull(fileService);

        CommittedBy = commit.CommittedBy;
        CommittedOn = commit.CommittedOn.ToString("MMM d, yyyy", CultureInfo.InvariantCulture);
        Message = commit.ShortMessage;

        // Looks up a known profile by the committer's name and email; when none matches, it falls
        // back to an "Anonymous" profile built from the commit's own name and email.
        Profile = teamService.Profiles
            .Lookup(commit.CommittedBy, commit.CommitterEmail)
            .ValueOr(CreateAnonymousProfile);

        Checkout = ReactiveCommand.CreateFromTask(OnCheckout);
        CherryPick = ReactiveCommand.CreateFromTask(OnCherryPick);
        CopyCommitIdToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(commit.Id));
        CreateBranch = ReactiveCommand.Create(OnCreateBranch);
        CreateTag = ReactiveCommand.Create(OnCreateTag);
        CreateAnnotatedTag = ReactiveCommand.Create(OnCreateAnnotatedTag);

        // Revert's availability follows the team service's ActiveProfile as it changes, mapped
        // through SelectNotNull into the can-execute stream.
        var canRevert = teamService
            .WhenAnyValue(x => x.ActiveProfile)
            .SelectNotNull();

        Revert = ReactiveCommand.Create(OnRevert, canRevert);
        // Revert is the only command built on an outside observable, so disposing it ends the
        // subscription to the team service.
        _cleanUp = Revert;
    }

    public ReactiveCommand<Unit, Unit> Checkout { get; }

    public ReactiveCommand<Unit, Unit> CherryPick { get; }

    public GitCommit Commit { get; }

    public string CommittedBy { get; }

    public string CommittedOn { get; }

    public ReactiveCommand<Unit, Unit> CopyCommitIdToClipboard { get; }

    public ReactiveCommand<Unit, Unit> CreateAnnotatedTag { get; }

    public ReactiveCommand<Unit, Unit> CreateBranch { get; }

    public ReactiveCommand<Unit, Unit> CreateTag { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public string Message { get; }

    public GitProfile Profile { get; }
    
    public ReactiveCommand<Unit, Unit> Revert { get; }

    public void Dispose() => _cleanUp.Dispose();

    public void UpdateContextMenu(XamContextMenu contextMenu)
    {
        var builder = new ContextMenuBuilder(contextMenu);
        // The same menu is refilled on every call, so clearing it first keeps items from earlier
        // calls from piling up.
        builder.Clear();

        builder.AddMenuItem("Checkout this commit", Checkout);
        builder.AddSeparator();

        builder.AddMenuItem("Create branch here", CreateBranch);

        // Cherry pick is offered only when this commit is not the tip of the current head branch.
        if (_teamService.Branches.Head.Tip != Commit.Id)
        {
            builder.AddMenuItem("Cherry pick this commit", CherryPick);
        }

        builder.AddMenuItem("Revert", Revert);
        builder.AddSeparator();

        builder.AddMenuItem("Copy commit ID to clipboard", CopyCommitIdToClipboard);
        builder.AddSeparator();

        builder.AddMenuItem("Create tag here", CreateTag);
        builder.AddMenuItem("Create annotated tag here", CreateAnnotatedTag);
    }

    private GitProfile CreateAnonymousProfile()
    {
        return new GitProfile("Anonymous", Commit.CommittedBy, Commit.CommitterEmail);
    }

    private async Task OnCheckout()
    {
        try
        {
            _teamService.Checkout(Commit);
            // The reload runs only after Checkout returns without throwing. A
            // VersionControlException skips the reload and is shown as an error, while other
            // exceptions leave through the command.
            await _documentManager.ReloadAllTrackedDocumentsAsync();
        }
        catch (VersionControlException e)
        {
            ShowError(e.Message);
        }
    }

    private async Task OnCherryPick()
    {
        try
        {
            var result = _teamService.CherryPick(Commit);

            // Only two outcomes are handled: a clean pick shows a message and reloads the
            // documents, while conflicts show a warning and reload nothing. Any other status does
            // nothing.
            switch (result.Status)
            {
                case GitCherryPickStatus.CherryPicked:
                    ShowInfo($"Successfully cherry picked comit {Commit}.");
                    await _documentManager.ReloadAllTrackedDocumentsAsync();
                    break;

                case GitCherryPickStatus.Conflicts:
                    ShowWarning($"There were conflicts cherry picking commit {Commit} that must be resolved manually.");
                    break;
            }
        }
        catch (VersionControlException e)
        {
            ShowError(e.Message);
        }
    }

    private void OnCreateAnnotatedTag()
    {
        _dialogService.ShowAddAnnotatedTagDialog(Commit.Id);
    }

    private void OnCreateBranch()
    {
        _dialogService.ShowAddBranchHereDialog(Commit);
    }

    private void OnCreateTag()
    {
        _dialogService.ShowAddTagDialog(Commit.Id);
    }

    private void OnRevert()
    {
        try
        {
            _teamService.Revert(Commit);
            _documentManager.ReloadAllTrackedDocumentsAsync();
        }
        catch (VersionControlException e)
        {
            // Unlike the other handlers, this one passes the exception object itself to the
            // message service rather than only its message text.
            _messageService.ShowError(e);
        }
    }

    /// <summary>
    /// These thin wrappers send text to the message service at the error, info or warning level.
    /// </summary>
    private void ShowError(string message)
    {
        _messageService.ShowError(message);
    }

    private void ShowInfo(string message)
    {
        _messageService.ShowInfo(message);
    }

    private void ShowWarning(string message)
    {
        _messageService.ShowWarning(message);
    }
}
