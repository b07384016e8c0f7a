/*
 * Serves as the tree node for one folder in a working directory. The node's child nodes are turned
 * into child view models through the factory and held in a cache keyed like those nodes. That
 * cache is published once so that a sorted, main-thread-bound collection can feed the tree, while
 * the same cache also answers path watches. The active item and editing state are not stored here
 * but passed up to the parent, so nested folders share whatever the level above holds. Adding a
 * folder, adding a runbook and renaming change the disk through the file service and then watch
 * the cache for the matching entry before selecting or editing it.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;
    using Evmeto.RunbookStudio.Services;
    using Evmeto.RunbookStudio.Shared.Exceptions;
    using Evmeto.RunbookStudio.Shared.Extensions;
    using Evmeto.RunbookStudio.VersionControl;

    public sealed class DirectoryInfoViewModel : FileSystemInfoViewModel, IWorkingDirectoryViewModel
    {
        private readonly ReadOnlyObservableCollection<FileSystemInfoViewModel> _children;
        /// <summary>
        /// Children keyed the same way as the node's children; SelectWhenLoaded and EditWhenLoaded
        /// look entries up in it by full path.
        /// </summary>
        private readonly IObservableCache<FileSystemInfoViewModel, string> _cache;
        /// <summary>
        /// Assigning a new subscription disposes the previous one, so only the latest pending edit
        /// watch stays alive.
        /// </summary>
        private readonly SerialDisposable _autoEdit = new SerialDisposable();
        /// <summary>
        /// Same rule for selection: a new SelectWhenLoaded call cancels any earlier watch that has
        /// not fired yet.
        /// </summary>
        private readonly SerialDisposable _autoSelect = new SerialDisposable();

        private readonly ITeamService _teamService;
        private readonly IDialogService _dialogService;

        private readonly CompositeDisposable _cleanUp;

        public DirectoryInfoViewModel(Node<GitFileSystemInfo, string> node,
                                      IWorkingDirectoryViewModel parent,
                                      IDialogService dialogService,
                                      IFileService fileService,
                                      IMessageService messageService,
                                      ITeamService teamService,
                                      IViewModelFactory viewModelFactory)
            : base(node, parent, fileService, messageService)
        {
            // Only checked here; fileService is kept by the base class and viewModelFactory is
            // captured by the Transform below.
            _ = EnsureThat.Ensure.Any.IsNotNull(fileService);
            _ = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

            _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
            _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService);

            this.IsDirectory = true;
            this.IsDropTarget = true;
            this.IsDraggable = true;

            this.AddRunbook = ReactiveCommand.Create(this.OnAddRunbook);
            _ = this.AddRunbook.ThrownExceptions.Subscribe(this.ShowError);

            this.AddFolder = ReactiveCommand.Create(this.OnAddFolder);
            _ = this.AddFolder.ThrownExceptions.Subscribe(this.ShowError);

            // Each child node gets its own view model with this folder as parent, and the cache
            // tracks adds and removes from the node.
            _cache =
                node.Children
                    .Connect()
                    .Transform(childNode => viewModelFactory.FileSystemInfoViewModel(childNode, this))
                    .AsObservableCache();

            // Publish holds back changes until Connect() is called at the end of the constructor,
            // so the children pipeline is attached before the first change set is pushed.
            IConnectableObservable<IChangeSet<FileSystemInfoViewModel, string>> connectableCache =
                _cache
                    .Connect()
                    .Publish();

            // The descending sort puts true before false, so folders come first and then items
            // sort by name. For example, folders "b" and "a" plus file "c" appear as a, b, c.
            // Binding happens on the main thread. DisposeMany disposes each child view model when
            // it leaves the set or the pipeline ends.
            IDisposable childrenCleanUp =
                connectableCache
                    .Sort(SortExpressionComparer<FileSystemInfoViewModel>.Descending(x => x.IsDirectory)
                                                                         .ThenByAscending(x => x.Name))
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Bind(out _children)
                    .DisposeMany()
                    .Subscribe();

            // Everything owned by this folder is released together in Dispose, including the live
            // Publish connection.
            _cleanUp = new CompositeDisposable(_cache, _autoEdit, _autoSelect,
                                               childrenCleanUp, connectableCache.Connect());
        }

        public ReactiveCommand<Unit, Unit> AddFolder { get; }

        public ReactiveCommand<Unit, Unit> AddRunbook { get; }

        public override IEnumerable<TreeNodeViewModel> Children => _children;

        public FileSystemInfoViewModel? ActiveItem
        {
            get => Parent.ActiveItem;
            set => Parent.ActiveItem = value;
        }

        public bool IsEditing
        {
            get => Parent.IsEditing;
            set => Parent.IsEditing = value;
        }

        /// <summary>
        /// Sets the active item on the first change reported for that key and then ends, because of
        /// Take(1).
        /// </summary>
        public void SelectWhenLoaded(string path)
        {
            _autoSelect.Disposable =
                _cache.Watch(path)
                      .Take(1)
                      .ObserveOn(RxSchedulers.MainThreadScheduler)
                      .Subscribe(x => this.ActiveItem = x.Current);
        }

        public void Edit(FileSystemInfoViewModel viewModel)
        {
            Parent.Edit(viewModel);
        }

        /// <summary>
        /// Returns silently when the destination is this folder or the user declines to overwrite;
        /// the busy cursor is removed when the using block ends, even if the copy throws.
        /// </summary>
        public override void Copy(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination))
            {
                return;
            }

            using (this.ShowBusyCursor())
            {
                FileService.CopyDirectory(this.FullPath, destination, true);
            }
        }

        public override void Move(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination))
            {
                return;
            }

            using (ShowBusyCursor())
            {
                FileService.MoveDirectory(FullPath, destination, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        /// <summary>
        /// Only RunbookStudioException is caught and shown; any other exception propagates. Editing
        /// is switched off only after a successful delete.
        /// </summary>
        protected override void OnDelete()
        {
            try
            {
                if (ShowYesOrNo($"Are you sure you want to delete '{this.Name}' and its content?") == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                FileService.DeleteDirectory(this.FullPath, true);
                this.IsEditing = false;
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Name holds the edited text and FileSystemInfo.Name the current name on disk; the two are
        /// compared case-sensitively, so a case-only change still goes on to the rename.
        /// </summary>
        protected override void OnRenamed()
        {
            if (FileSystemInfo.Name.Equals(Name))
            {
                return;
            }

            // An invalid name is reverted to the disk name without any message.
            if (!Name.IsValidFileName())
            {
                Name = FileSystemInfo.Name;
                return;
            }

            try
            {
                // For example, renaming "a" to "b" in folder "repo" makes the parent watch
                // "repo/b". The watch is registered before the rename so the renamed entry can be
                // selected when it appears in the parent's cache.
                var newFullPath = Path.Combine(DirectoryName, Name);
                Parent.SelectWhenLoaded(newFullPath);
                FileService.RenameDirectory(FullPath, Name);
            }
            catch (RunbookStudioException ex)
            {
                // On failure the displayed name goes back to the disk name before the error is
                // shown.
                Name = FileSystemInfo.Name;
                ShowError(ex);
            }
        }

        /// <summary>
        /// Unlike SelectWhenLoaded this has no Take(1); it keeps calling Parent.Edit for every add
        /// of that path until replaced by another call or disposed.
        /// </summary>
        private void EditWhenLoaded(string path)
        {
            _autoEdit.Disposable =
                _cache.Watch(path)
                      .Where(x => x.Reason == ChangeReason.Add)
                      .ObserveOn(RxSchedulers.MainThreadScheduler)
                      .Subscribe(x => Parent.Edit(x.Current));
        }

        /// <summary>
        /// Builds the set of target paths that copying or moving this folder's contents would
        /// write, then keeps those that already exist as files. A file x in this folder maps to
        /// destination/x. A file y inside subfolder S maps to destination/S/y, because subfolder
        /// files are taken relative to this folder's FullPath. Only children already loaded into
        /// _children are considered, and the HashSet drops repeated paths.
        /// </summary>
        private ICollection<string> FindDuplicates(string destination)
        {
            var candidates = new HashSet<string>();

            foreach (FileSystemInfoViewModel child in _children)
            {
                if (child is DirectoryInfoViewModel directory)
                {
                    foreach (string file in FileService.GetAllFiles(directory.FullPath))
                    {
                        var relative = file.GetRelativePath(FullPath);
                        var dest = Path.Combine(destination, relative);
                        _ = candidates.Add(dest);
                    }
                }
                else if (child is FileInfoViewModel file)
                {
                    var dest = Path.Combine(destination, file.Name);
                    _ = candidates.Add(dest);
                }
            }

            return candidates.Where(x => FileService.FileExists(x)).ToList();
        }

        private bool IsCopyOrMoveAllowed(string destination)
        {
            // Copying or moving a folder onto itself is refused without a prompt, comparing paths
            // case-insensitively.
            if (destination.Equals(FullPath, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            ICollection<string> duplicates = FindDuplicates(destination);

            // With no clashes the operation goes ahead. With one clash the prompt names the file,
            // and with more it gives the count; anything but Yes cancels. The "is string text"
            // pattern only binds the message for use in the same expression.
            return duplicates.Count switch
            {
                0 => true,
                1 => $"The destination already has a file named '{duplicates.First()}'. Do you want to replace the file in the destination?'" is string text &&
                     ShowYesOrNo(text) == System.Windows.MessageBoxResult.Yes,
                _ => $"The destination has {duplicates.Count} files with the same name. Do you want to replace the files in the destination?" is string text &&
                     ShowYesOrNo(text) == System.Windows.MessageBoxResult.Yes,
            };
        }

        private void OnAddFolder()
        {
            // The unique-name service picks a free name based on "NewFolder" inside this folder,
            // and the edit watch starts after the folder is created on disk.
            var source = FileService.GetUniqueDirectoryName(Path.Combine(FullPath, "NewFolder"));
            FileService.CreateDirectory(source);
            EditWhenLoaded(source);
        }

        private void OnAddRunbook()
        {
            // When there is no active profile the dialog gets an empty author.
            var author = _teamService.ActiveProfile?.Name ?? string.Empty;
            var result = _dialogService.ShowAddRunbookDialog(FullPath, author);
            // When the dialog returns no value nothing happens; otherwise the returned path is
            // selected once it appears among this folder's children.
            if (!result.HasValue)
            {
                return;
            }

            IsExpanded = true;
            SelectWhenLoaded(result.Value);
        }
    }
}
