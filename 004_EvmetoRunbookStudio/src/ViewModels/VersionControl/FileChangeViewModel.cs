/*
 * View model for one row in a version-control change list. It wraps a single file status entry and
 * joins the entry's relative path onto the active repository path to get the file's absolute path.
 * It offers commands to copy that path, discard the file's changes, show its folder, delete it and
 * open it as a runbook. Discard is enabled only when the entry is tracked and the head stream
 * reports true. The other file commands depend on whether the file existed when the row was built.
 * Errors thrown by the commands are passed to ShowError.
 */
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class FileChangeViewModel : ViewModelBase
    {
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Mirrors the team service's current head branch. It is disposed in Dispose.
        /// </summary>
        private readonly ObservableAsPropertyHelper<GitBranch> _head;
        private readonly FileStatusEntry _statusEntry;
        private readonly ITeamService _teamService;
        private bool _isSelected;

        public FileChangeViewModel(
            FileStatusEntry statusEntry,
            IDialogService dialogService,
            IDocumentManager documentManager,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService) : base(messageService)
        {
            _dialogService = EnsureArg.IsNotNull(dialogService);
            _documentManager = EnsureArg.IsNotNull(documentManager);
            _teamService = EnsureArg.IsNotNull(teamService);
            _statusEntry = EnsureArg.IsNotNull(statusEntry);
            _fileService = EnsureArg.IsNotNull(fileService);


            // New rows start selected, so a parent that counts selected rows includes them
            // straight away.
            IsSelected = true;

            // WhenAnyValue follows the whole property chain, so Head updates when either Branches
            // or its Head raises a change notification.
            _head = this.WhenAnyValue(x => x._teamService.Branches.Head)
                    .ToProperty(this, x => x.Head);

            // Computed once, so FullPath does not follow a later switch of the active repository.
            FullPath = _teamService.ActiveRepository.Path.CombinePaths(statusEntry.Path);

            CopyPathToClipboard = ReactiveCommand.Create(OnCopyPathToClipboard);


            // SelectNotNull turns the head stream into booleans here, because CombineLatest below
            // combines its values with &&.
            var teamConditions = this.WhenAnyValue(x => x.Head)
                                    .SelectNotNull();

            // The tracked flag is read once and emitted once. CombineLatest emits nothing until
            // the head stream has also produced a value.
            var discardChangesCondition = Observable.Return(statusEntry.IsTracked())
                                                    .CombineLatest(teamConditions, (x, y) => x && y);

            DiscardChanges = ReactiveCommand.CreateFromTask(OnDiscardChanges, discardChangesCondition);
            // With no subscriber, ReactiveUI passes command exceptions to its default exception
            // handler. Subscribing here turns them into an error message instead.
            DiscardChanges.ThrownExceptions.Subscribe(e => ShowError(e.Message));

            // Existence is checked only at construction. A file created or removed later does not
            // change which commands are enabled.
            var fileExistsCondition = Observable.Return(statusEntry.FileExists());
            ShowInFolder = ReactiveCommand.Create(OnShowInFolder, fileExistsCondition);
            ShowInFolder.ThrownExceptions.Subscribe(e => ShowError(e.Message));

            Delete = ReactiveCommand.Create(DoDelete, fileExistsCondition);
            Delete.ThrownExceptions.Subscribe(e => ShowError(e.Message));

            Open = ReactiveCommand.CreateFromTask(OnOpen, fileExistsCondition);
            Open.ThrownExceptions.Subscribe(e => ShowError(e.Message));
        }

        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> DiscardChanges { get; }

        public string FullPath { get; }

        public GitBranch Head => _head.Value;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public ReactiveCommand<Unit, Unit> Open { get; }

        public string RelativePath => _statusEntry.Path;

        public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

        public GitFileStatus Status => _statusEntry.Status;

        protected override void Dispose(bool disposing)
        {
            _head.Dispose();
        }

        /// <summary>
        /// Only a "No" answer cancels. Any other dialog result goes on to delete the file.
        /// </summary>
        private void DoDelete()
        {
            var result = _dialogService.ShowYesOrNo("Do you really want to delete " + RelativePath + "?");

            if (result == MessageBoxResult.No)
            {
                return;
            }

            _fileService.DeleteFile(FullPath);
        }

        private void OnCopyPathToClipboard()
        {
            _fileService.CopyTextToClipboard(FullPath);
        }

        /// <summary>
        /// Declining the prompt makes no change. The changes are discarded before the document is
        /// reloaded, so the reload picks up the restored contents. Only VersionControlException is
        /// shown in a dialog here; other exceptions reach the command's ThrownExceptions handler.
        /// </summary>
        private async Task OnDiscardChanges()
        {
            try
            {
                var message = $"This will discard changes to '{RelativePath}'. Do you want to continue?";
                var result = _dialogService.ShowYesOrNo(message);

                if (result == MessageBoxResult.No)
                {
                    return;
                }

                _teamService.Changes.DiscardChanges(FullPath);

                await _documentManager.ReloadDocumentAsync(FullPath, true);
            }
            catch (VersionControlException ex)
            {
                _dialogService.ShowError(ex.Message);
            }
        }

        private async Task OnOpen()
        {
            await _documentManager.OpenRunbookAsync(FullPath);
        }

        private void OnShowInFolder()
        {
            // For example, a full path of C:\repo\docs\a.txt gives C:\repo\docs as the folder to
            // open.
            var folderPath = Path.GetDirectoryName(FullPath);
            _fileService.OpenFolderLocation(folderPath);
        }
    }
}
