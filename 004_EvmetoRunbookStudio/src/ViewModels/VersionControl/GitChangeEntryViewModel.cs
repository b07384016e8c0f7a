/*
 * Represents one file changed by a commit and offers three commands: copy its absolute path, open
 * its containing folder, and open the runbook as it was stored in that commit. The constructor
 * resolves the path against the active repository and sends each command's failures to the error
 * dialog. Open reads the file content for the commit through the team service and deserializes it.
 * It then wraps the result in a runbook view model and hands that to the document manager.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitChangeEntryViewModel : ReactiveObject
{
    /// <summary>
    /// The commit whose stored content Open reads, and whose string form labels the opened
    /// document.
    /// </summary>
    private readonly GitCommit _commit;
    private readonly IDocumentManager _documentManager;
    private readonly ITeamService _teamService;
    private readonly IRunbookSerializer _runbookSerializer;
    private readonly IViewModelFactory _viewModelFactory;

    public GitChangeEntryViewModel(
        GitCommit commit,
        GitChangeEntry changeEntry,
        IDialogService dialogService,
        IDocumentManager documentManager,
        IFileService fileService,
        ITeamService teamService,
        IRunbookSerializer runbookSerializer,
        IViewModelFactory viewModelFactory)
    {
        _commit = EnsureThat.Ensure.Any.IsNotNull(commit);
        EnsureThat.Ensure.Any.IsNotNull(changeEntry);
        EnsureThat.Ensure.Any.IsNotNull(dialogService);
        _documentManager = EnsureThat.Ensure.Any.IsNotNull(documentManager);
        _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService);
        _runbookSerializer = EnsureThat.Ensure.Any.IsNotNull(runbookSerializer);
        _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

        Path = changeEntry.Path;
        // Path is relative to the repository root, so it is joined to the active repository's
        // path; for example, repository "C:\repo" and path "books\a.rb" give "C:\repo\books\a.rb".
        FullPath = System.IO.Path.Combine(teamService.ActiveRepository.Path, Path);
        ChangeStatus = changeEntry.Status;

        CopyPath = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(FullPath));
        // Subscribing to ThrownExceptions sends a failing command's exception to the error dialog,
        // so ReactiveUI does not treat it as unhandled.
        CopyPath.ThrownExceptions.Subscribe(dialogService.ShowError);

        var directory = System.IO.Path.GetDirectoryName(FullPath) !;
        // Observable.Return yields one value taken now, so the folder's existence is checked once
        // at construction and never rechecked while this object lives.
        var openLocationCanExecute = Observable.Return(fileService.DirectoryExists(directory));

        OpenLocation = ReactiveCommand.Create(() => fileService.OpenFolderLocation(directory), openLocationCanExecute);
        OpenLocation.ThrownExceptions.Subscribe(dialogService.ShowError);

        // Open is enabled only when the change entry reports that the file exists, and this too is
        // fixed at construction.
        var openCanExecute = Observable.Return(changeEntry.Exists);
        Open = ReactiveCommand.Create(OpenFile, openCanExecute);
        Open.ThrownExceptions.Subscribe(dialogService.ShowError);
    }

    public GitChangeKind ChangeStatus { get; }

    public ReactiveCommand<Unit, Unit> CopyPath { get; }

    public string FullPath { get; }

    public ReactiveCommand<Unit, Unit> Open { get; }

    public ReactiveCommand<Unit, Unit> OpenLocation { get; }

    public string Path { get; }

    private IRunbook DeserializeRunbook()
    {
        // The content comes from the commit rather than the working tree, so the opened runbook
        // shows this historical version of the file.
        var content = _teamService.ReadFileContent(_commit, Path);
        return _runbookSerializer.DeserializeFromBlob(content, Path);
    }

    private void OpenFile()
    {
        var runbook = DeserializeRunbook();
        var runbookViewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
        // The name is set before the document manager opens the view model, so the document title
        // shows which commit it came from.
        runbookViewModel.DisplayName = $"{runbook.Name} ({_commit})";

        _documentManager.Open(runbookViewModel);
    }
}
