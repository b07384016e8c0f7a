/*
 * View model for one file left conflicted by a merge, where a null Ours or Theirs entry means that
 * side deleted the file. It can open either side's blob as a read-only-style runbook document and
 * resolve the conflict by keeping one side. Keeping a side either removes the file, or writes the
 * chosen blob over the working copy and stages it. It also offers reveal, copy-path and delete
 * commands on the working file. A reactive binding turns IsResolved into FileStatus, and the
 * context menu, hint and resolve handlers all branch on which sides of the conflict exist.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class MergeConflictViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the repository-relative path that RelativePath, FullPath and the file-system
        /// commands resolve through the team service.
        /// </summary>
        private readonly FileStatusEntry _statusEntry;
        /// <summary>
        /// Holds the Ours and Theirs index entries; a null side drives the menu labels, the hint
        /// text and which resolve path runs.
        /// </summary>
        private readonly GitConflict _conflict;

        private readonly IDocumentManager _documentManager;
        private readonly IMessageService _messageService;
        private readonly IFileService _fileService;

        private readonly ITeamService _teamService;
        private readonly IRunbookSerializer _runbookSerializer;

        private readonly IViewModelFactory _viewModelFactory;
        private GitFileStatus fileStatus;
        /// <summary>
        /// Starts false, so the binding in the constructor sets FileStatus to Conflicted at
        /// construction.
        /// </summary>
        private bool resolved;

        public MergeConflictViewModel(FileStatusEntry statusEntry, 
            GitConflict conflict,
            IDocumentManager documentManager,
            IFileService fileService, 
            IMessageService messageService, 
            ITeamService teamService, 
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory) : base(messageService)
        {
            _statusEntry = Ensure.Any.IsNotNull(statusEntry, nameof(statusEntry));
            _conflict = Ensure.Any.IsNotNull(conflict, nameof(conflict));
            _documentManager = EnsureArg.IsNotNull(documentManager, nameof(documentManager));
            _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // WhenAnyValue emits the current value on subscription, so FileStatus is Conflicted
            // immediately and becomes Unaltered whenever IsResolved turns true.
            this.WhenAnyValue(x => x.IsResolved)
                .Select(resolved => resolved ? GitFileStatus.Unaltered : GitFileStatus.Conflicted)
                .BindTo(this, x => x.FileStatus);

            // The existence check runs once here and the observable yields a single value. Copy
            // path and Show in folder therefore keep this enabled state for the view model's
            // lifetime, even if the file appears or disappears later.
            IObservable<bool> fileExists = DoFileExists();
            CopyPathToClipboard = ReactiveCommand.Create(DoCopyPathToClipboard, fileExists);
            ShowInFolder = ReactiveCommand.Create(DoShowInFolder, fileExists);

            // Routing ThrownExceptions to the message service keeps a failure from terminating the
            // command's observable pipeline.
            ShowInFolder.ThrownExceptions.Subscribe(messageService.ShowError);

            Delete = ReactiveCommand.Create(OnDelete);
            Delete.ThrownExceptions.Subscribe(messageService.ShowError);

            // Each open command is executable only when its side has an index entry, because a
            // deleted side has no blob to read.
            IObservable<bool> oursExists = Observable.Return(conflict.Ours != null);
            OpenMine = ReactiveCommand.CreateFromTask(OnOpenOurVersion, oursExists);

            IObservable<bool> theirsExists = Observable.Return(conflict.Theirs != null);
            OpenTheirs = ReactiveCommand.CreateFromTask(OnOpenTheirVersion, theirsExists);

            // The resolve commands carry no can-execute gate; the handlers decide what to do from
            // which sides exist.
            ResolveUsingMine = ReactiveCommand.CreateFromTask(OnResolveUsingMine);
            ResolveUsingTheirs = ReactiveCommand.CreateFromTask(OnResolveUsingTheirs);

            // Computed once, since the conflict passed to the constructor is never replaced.
            Hint = BuildHint();
        }

        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public GitFileStatus FileStatus
        {
            get => fileStatus;
            set => this.RaiseAndSetIfChanged(ref fileStatus, value);
        }

        public string Hint { get; }

        public ReactiveCommand<Unit, Unit> OpenMine { get; }

        public ReactiveCommand<Unit, Unit> OpenTheirs { get; }

        public ReactiveCommand<Unit, Unit> ResolveUsingMine { get; }

        public ReactiveCommand<Unit, Unit> ResolveUsingTheirs { get; }

        public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

        public bool IsResolved
        {
            get => resolved;
            set => this.RaiseAndSetIfChanged(ref resolved, value);
        }

        public string RelativePath => _statusEntry.Path;

        public string FullPath => _statusEntry.Path;

        /// <summary>
        /// Clears and rebuilds the menu on every call. The middle group's labels spell out each
        /// resolve command's effect. For example, with Ours null and Theirs present, "mine" is a
        /// deletion, so ResolveUsingMine is shown as "Delete the file (mine)". Both sides present,
        /// or both null, fall through to the generic labels.
        /// </summary>
        public void RefreshContextMenu(XamContextMenu contextMenu)
        {
            contextMenu.Clear();
            contextMenu.AddMenuItem("Open mine", OpenMine);
            contextMenu.AddMenuItem("Open theirs", OpenTheirs);

            contextMenu.AddSeparator();

            if (_conflict.Ours == null && _conflict.Theirs != null)
            {
                contextMenu.AddMenuItem("Delete the file (mine)", ResolveUsingMine);
                contextMenu.AddMenuItem("Keep modified version (theirs)", ResolveUsingTheirs);

                contextMenu.AddSeparator();
            }
            else if (_conflict.Ours != null && _conflict.Theirs == null)
            {
                contextMenu.AddMenuItem("Keep modified version (mine)", ResolveUsingMine);
                contextMenu.AddMenuItem("Delete the file (theirs)", ResolveUsingTheirs);

                contextMenu.AddSeparator();
            }
            else
            {
                contextMenu.AddMenuItem("Keep my version", ResolveUsingMine);
                contextMenu.AddMenuItem("Keep their version", ResolveUsingTheirs);

                contextMenu.AddSeparator();
            }

            contextMenu.AddMenuItem("Show in folder", ShowInFolder);
            contextMenu.AddMenuItem("Copy path to clipboard", CopyPathToClipboard);

            contextMenu.AddSeparator();

            contextMenu.AddMenuItem("Delete file", Delete);
        }

        /// <summary>
        /// Only both sides present gives the "modified on both branches" text; any other
        /// combination, including both null, gives the modified/deleted text.
        /// </summary>
        private string BuildHint()
        {
            if (_conflict.Ours != null && _conflict.Theirs != null)
            {
                return $"{FullPath} has been modified on both branches";
            }

            return $"{FullPath} has been modified on one branch, but deleted on the other.";
        }

        private void DoCopyPathToClipboard()
        {
            string fullPath = _teamService.GetFullPath(RelativePath);
            _fileService.CopyTextToClipboard(fullPath);
        }

        /// <summary>
        /// Resolves the relative path against the repository before checking, because FileExists
        /// needs a full path.
        /// </summary>
        private IObservable<bool> DoFileExists()
        {
            string fullPath = _teamService.GetFullPath(RelativePath);
            return Observable.Return(_fileService.FileExists(fullPath));
        }

        private void DoShowInFolder()
        {
            // Reveals the containing directory rather than the file, so only the parent path is
            // passed on.
            string parent = Path.GetDirectoryName(_teamService.GetFullPath(_statusEntry.Path));
            _fileService.OpenFolderLocation(parent);
        }

        private void OnDelete()
        {
            string message = $"Do you really want to delete {FullPath}?";
            // Only an explicit No cancels; any other result from the dialog proceeds to remove the
            // file.
            if (_messageService.ShowYesOrNo(message) == MessageBoxResult.No)
            {
                return;
            }

            _teamService.RemoveFile(RelativePath);
        }

        /// <summary>
        /// Reads our side from the repository blob rather than from the working copy, then
        /// deserializes it into a runbook. It opens the runbook as a separate document labelled
        /// "(mine)" whose FilePath points at the working-copy location under the repository root.
        /// </summary>
        private async Task OnOpenOurVersion()
        {
            if (_teamService.ActiveRepository == null || _conflict.Ours == null)
            {
                return;
            }

            try
            {
                string serializedRunbook = _teamService.GetBlobContentText(_conflict.Ours.Id);
                Shared.Models.IRunbook runbook = await _runbookSerializer.DeserializeFromBlobAsync(serializedRunbook, RelativePath);

                ViewModels.Runbook.IRunbookViewModel runbookViewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
                runbookViewModel.DisplayName = $"{runbook.Name} (mine)";

                string fullPath = _teamService.ActiveRepository.Path.CombinePaths(_conflict.Ours.Path);
                runbookViewModel.FilePath = fullPath;

                _documentManager.Open(runbookViewModel);
            }
            catch (RunbookStudioException ex)
            {
                // Only RunbookStudioException is reported here; other exceptions propagate out of
                // the command.
                ShowError($"Failed to open our version of the conflicted runbook. {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors OnOpenOurVersion for the other side, labelling the document "(theirs)" and
        /// reading Theirs' blob and path.
        /// </summary>
        private async Task OnOpenTheirVersion()
        {
            if (_teamService.ActiveRepository == null || _conflict.Theirs == null)
            {
                return;
            }

            try
            {
                string serializedRunbook = _teamService.GetBlobContentText(_conflict.Theirs.Id);
                Shared.Models.IRunbook runbook = await _runbookSerializer.DeserializeFromBlobAsync(serializedRunbook, RelativePath);

                ViewModels.Runbook.IRunbookViewModel runbookViewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
                runbookViewModel.DisplayName = $"{runbook.Name} (theirs)";

                string fullPath = _teamService.ActiveRepository.Path.CombinePaths(_conflict.Theirs.Path);
                runbookViewModel.FilePath = fullPath;

                _documentManager.Open(runbookViewModel);
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to open their version of the conflicted runbook. {ex.Message}");
            }
        }

        /// <summary>
        /// There are three outcomes. Ours null with Theirs present removes the file and stops. Both
        /// present writes our blob over the working copy and then stages it. Ours present with
        /// Theirs null skips the write and only stages, keeping the working copy as it is. Both
        /// null does nothing.
        /// </summary>
        private async Task OnResolveUsingMine()
        {
            try
            {
                if (_conflict.Ours == null && _conflict.Theirs != null)
                {
                    // Locally deleted, keep this change by deleting the file
                    _teamService.RemoveFile(_conflict.Theirs.Path);
                    // Returning here skips staging, because the removal itself records the
                    // resolution.
                    return;
                }

                if (_conflict.Theirs != null && _conflict.Ours != null)
                {
                    // Conflicted merge, keep this change by resolving
                    await ResolveMergeConflict(_conflict.Ours);
                }

                // Staging our path marks the conflict resolved in the index; when Theirs is null
                // this is the only step taken.
                if (_conflict.Ours != null)
                {
                    _teamService.Changes.Stage(_conflict.Ours.Path);
                }
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to resolve the runbook using our version. {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors OnResolveUsingMine with the sides swapped: a null Theirs removes the file at
        /// Ours' path, otherwise Theirs is written if both exist, and then staged.
        /// </summary>
        private async Task OnResolveUsingTheirs()
        {
            try
            {
                if (_conflict.Theirs == null && _conflict.Ours != null)
                {
                    // Remotely deleted, keep this change by deleting the file
                    _teamService.RemoveFile(_conflict.Ours.Path);
                    return;
                }

                // This property pattern is equivalent to checking that both Ours and Theirs are
                // non-null.
                if (_conflict is { Ours: not null, Theirs: not null })
                {
                    // Conflicted merge, keep this change by resolving
                    await ResolveMergeConflict(_conflict.Theirs);
                }

                if (_conflict.Theirs != null)
                {
                    _teamService.Changes.Stage(_conflict.Theirs.Path);
                }
            }
            catch (RunbookStudioException ex)
            {
                ShowError($"Failed to resolve the runbook using their version. {ex.Message}");
            }
        }

        /// <summary>
        /// Returns without writing when no repository is active, yet the calling handler still goes
        /// on to stage the path.
        /// </summary>
        private async Task ResolveMergeConflict(GitIndexEntry indexEntry)
        {
            if (_teamService.ActiveRepository == null)
            {
                return;
            }

            // Write the chosen version over the working copy and reload any open document
            await Task.Run(() =>
            {
                // Task.Run moves the blob read and file write off the calling thread; the blob is
                // fetched by id, and the target path comes from the entry's repository-relative
                // path.
                string destinationFile = _teamService.ActiveRepository.Path.CombinePaths(indexEntry.Path);
                string content = _teamService.GetBlobContentText(indexEntry.Id);

                _fileService.WriteAllText(destinationFile, content);
                _documentManager.ReloadDocumentAsync(destinationFile, false);
            });
        }
    }
}
