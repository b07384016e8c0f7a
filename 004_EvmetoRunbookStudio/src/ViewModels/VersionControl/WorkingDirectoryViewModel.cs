/*
 * Drives the explorer tree for the active repository's working directory. The team service's file
 * set is turned into a tree by directory name, and each node is wrapped by the view-model factory.
 * The results go into a cache, which is published once and feeds a sorted, main-thread-bound
 * Children collection; DisposeMany disposes removed nodes. Cut and Copy gather the active item
 * into a shared list, and Paste copies or moves that list into a destination after asking about
 * overwrites. Two serial slots hold the pending watch that selects or starts editing an item once
 * it appears in the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class WorkingDirectoryViewModel : RunbookStudioScreen, IWorkingDirectoryViewModel
{
    /// <summary>
    /// Assigning a new subscription disposes the previous one, so only one pending auto-edit watch
    /// exists at a time; Edit empties it.
    /// </summary>
    private readonly SerialDisposable _autoEdit = new();
    /// <summary>
    /// Same replace-on-assign rule for the pending selection watch started by SelectWhenLoaded.
    /// </summary>
    private readonly SerialDisposable _autoSelect = new();
    private readonly IObservableCache<FileSystemInfoViewModel, string> _cache;
    private readonly ReadOnlyObservableCollection<FileSystemInfoViewModel> _children;
    private readonly IDisposable _cleanUp;
    /// <summary>
    /// Filled by Cut and Copy and read by Paste; _cutCopyMode says whether Paste copies or moves
    /// these items.
    /// </summary>
    private readonly List<FileSystemInfoViewModel> _cutOrCopiedItems = [];
    private readonly IDialogService _dialogService;
    private readonly IFileService _fileService;
    private readonly ITeamService _teamService;
    private CutCopyMode _cutCopyMode;
    private object[] _selectedItems = [];
    private bool _isEditing;
    private FileSystemInfoViewModel? _activeItem;

    public WorkingDirectoryViewModel(
        IDialogService dialogService,
        IFileService fileService,
        IMessageService messageService,
        ITeamService teamService,
        IViewModelFactory viewModelFactory)
        : base(messageService, "Explorer")
    {
        Ensure.Any.IsNotNull(messageService, nameof(messageService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(File));
        _teamService = Ensure.Any.IsNotNull(teamService);

        // Only allow team operations if we have an active repository which is valid
        var canExecuteTeamsCommand = this.WhenAnyValue(x => x._teamService.ActiveRepository)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SelectNotNull();

        // Errors thrown while adding a folder are routed to ShowError instead of escaping the
        // command.
        AddFolder = ReactiveCommand.Create(OnAddFolder, canExecuteTeamsCommand);
        AddFolder.ThrownExceptions.Subscribe(ShowError);

        AddRunbook = ReactiveCommand.Create(OnAddRunbook, canExecuteTeamsCommand);

        CopyPathToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(FullPath), canExecuteTeamsCommand);
        ShowInFolder = ReactiveCommand.Create(() => fileService.OpenFolderLocation(DirectoryName), canExecuteTeamsCommand);

        // Only allow cut and copy if we have an active item
        var activeItemObservable = this.WhenAnyValue(x => x.ActiveItem)
            .SelectNotNull();

        Cut = ReactiveCommand.Create(OnCut, activeItemObservable);
        Copy = ReactiveCommand.Create(OnCopy, activeItemObservable);

        // Pasting should always be allowed, we use the current selection at the time of calling to determine
        // where to paste
        Paste = ReactiveCommand.Create(OnPaste);

        // The cache is keyed by string, and SelectWhenLoaded and EditWhenLoaded watch it by path.
        // Each tree node is handed to the factory together with this view model.
        _cache = teamService.Files.Connect()
            .TransformToTree(info => info.DirectoryName)
            .Transform(node => viewModelFactory.FileSystemInfoViewModel(node, this))
            .AsObservableCache();

        // Publish lets the sort/bind chain share one upstream subscription. Nothing flows until
        // shared.Connect() runs inside the CompositeDisposable, after the chain below has
        // subscribed, so no initial changes are missed.
        var shared = _cache.Connect().Publish();

        // Descending on IsDirectory puts folders (true) before files, then each group is ordered
        // by name ascending.
        var cleanup = shared
            .Sort(SortExpressionComparer<FileSystemInfoViewModel>.Descending(x => x.IsDirectory)
                .ThenByAscending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _children)
            .DisposeMany()
            .Subscribe();

        // Disposing this disconnects the published stream, ends any pending auto-edit or
        // auto-select watch, and releases the cache and the listed commands.
        _cleanUp = new CompositeDisposable(_cache, _autoEdit, _autoSelect, AddFolder,
                                                            CopyPathToClipboard, ShowInFolder,
                                                            cleanup, shared.Connect());
    }

    public ReactiveCommand<Unit, Unit> AddFolder { get; }

    public ReactiveCommand<Unit, Unit> AddRunbook { get; }

    public IEnumerable<FileSystemInfoViewModel> Children => _children;

    public ReactiveCommand<Unit, Unit> Copy { get; }

    public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

    public ReactiveCommand<Unit, Unit> Cut { get; }

    /// <summary>
    /// The parent of the repository path, used by ShowInFolder; empty when no repository is active.
    /// </summary>
    public string DirectoryName =>
        string.IsNullOrEmpty(FullPath) ? string.Empty : Path.GetDirectoryName(FullPath);

    public string FullPath => _teamService.ActiveRepository?.Path ?? string.Empty;

    public ReactiveCommand<Unit, Unit> Paste { get; }

    public object[] SelectedItems
    {
        get => _selectedItems;
        set => this.RaiseAndSetIfChanged(ref _selectedItems, value);
    }

    public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    public bool IsEditing { get => _isEditing;
        set => this.RaiseAndSetIfChanged(ref _isEditing, value); }

    public FileSystemInfoViewModel? ActiveItem { get => _activeItem; 
        set => this.RaiseAndSetIfChanged(ref _activeItem, value); }
    

    /// <summary>
    /// Clearing _autoEdit ends the watch from EditWhenLoaded. That watch has no Take(1), so this is
    /// what stops it after its first update.
    /// </summary>
    public void Edit(FileSystemInfoViewModel viewModel)
    {
        ActiveItem = viewModel;
        IsEditing = true;
        _autoEdit.Disposable = Disposable.Empty;
    }

    public void SelectWhenLoaded(string fullPath)
    {
        // Take(1) selects the item on its first cache update, then the watch completes.
        _autoSelect.Disposable = _cache.Watch(fullPath)
                                    .Take(1)
                                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                                    .Subscribe(x => ActiveItem = x.Current);
    }

    /// <summary>
    /// The destination is the active item itself when it is a folder, otherwise the repository
    /// root. For example, with folder "docs" active and a copied file "a.txt", the target is
    /// Path.Combine(docs full path, "a.txt"). If the user declines to overwrite, nothing is pasted
    /// and the gathered items are kept.
    /// </summary>
    public void OnPaste()
    {
        // Paste is always enabled, so nothing active makes it a silent no-op.
        if (ActiveItem == null)
            return;

        try
        {
            var destination = ActiveItem.IsDirectory ? ActiveItem.FullPath : FullPath;
            if (!CheckForDuplicates(destination))
            {
                return;
            }

            foreach (var item in _cutOrCopiedItems.OrderByDescending(x => x.Name))
            {
                var newFullPath = Path.Combine(destination, item.Name);
                if (_cutCopyMode == CutCopyMode.Copy)
                {
                    item.Copy(newFullPath);
                }
                else
                {
                    item.Move(newFullPath);
                }
            }

            // Reached only when every item was copied or moved without an exception; a failure
            // partway leaves the list intact for another attempt.
            _cutOrCopiedItems.Clear();
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    private bool CheckForDuplicates(string destination)
    {
        // The number of existing target paths picks the prompt. With 0 the paste proceeds without
        // asking; with 1 that path is named; with, say, 3 the message reports "3 files". Keys are
        // already distinct from FindDuplicates' set.
        var duplicates = FindDuplicates(_cutOrCopiedItems, destination).ToDictionary(x => x, _ => false).ToList();
        switch (duplicates.Count)
        {
            case 0:
                return true;
            case 1:
                {
                    var message =
                        $"The destination already has a file named '{duplicates.First().Key}'. Do you want to replace the file in the destination?'";
                    return ShowYesOrNo(message) == MessageBoxResult.Yes;
                }
            default:
                {
                    var message =
                        $"The destination has {duplicates.Count} files with the same name. Do you want to replace the files in the destination?";
                    return ShowYesOrNo(message) == MessageBoxResult.Yes;
                }
        }
    }

    private void EditWhenLoaded(string path)
    {
        _autoEdit.Disposable = _cache.Watch(path).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x => Edit(x.Current));
    }

    /// <summary>
    /// Collects, as a set, every path the paste would write. For a folder, each file inside it is
    /// made relative to the folder's parent so the folder name is kept under the destination. For a
    /// file, the path is just its name under the destination. Items of other types are skipped.
    /// Only paths that already exist are returned, and the existence check runs lazily when the
    /// caller enumerates.
    /// </summary>
    private IEnumerable<string> FindDuplicates(IEnumerable<FileSystemInfoViewModel> items, string destination)
    {
        var duplicates = new HashSet<string>();
        foreach (var item in items)
        {
            if (item is DirectoryInfoViewModel directoryInfo)
            {
                var allFiles = _fileService.GetAllFiles(directoryInfo.FullPath);
                foreach (var file in allFiles)
                {
                    var relative = file.GetRelativePath(Path.GetDirectoryName(directoryInfo.FullPath) ?? string.Empty);
                    var combinedPath = Path.Combine(destination, relative);
                    duplicates.Add(combinedPath);
                }
            }
            else if (item is FileInfoViewModel fileInfo)
            {
                var combined = Path.Combine(destination, fileInfo.Name);
                duplicates.Add(combined);
            }
        }

        return duplicates.Where(x => _fileService.FileExists(x));
    }

    private void OnAddFolder()
    {
        var currentPath = _teamService.ActiveRepository?.Path;
        if (string.IsNullOrEmpty(currentPath))
            return;

        // A unique name based on "NewFolder" under the repository root avoids clashing with an
        // existing folder. The new folder is put into edit mode once it appears in the cache.
        var newFolder = _fileService.GetUniqueDirectoryName(Path.Combine(currentPath, "NewFolder"));

        _fileService.CreateDirectory(newFolder);
        EditWhenLoaded(newFolder);
    }

    private void OnAddRunbook()
    {
        var repo = _teamService.ActiveRepository;
        if (repo == null)
            return;

        var profileName = _teamService.ActiveProfile?.Name ?? string.Empty;
        // The dialog's optional result is empty when cancelled; otherwise the new runbook is
        // selected once it appears in the cache.
        var fileName = _dialogService.ShowAddRunbookDialog(repo.Path, profileName);
        if (!fileName.HasValue)
            return;

        SelectWhenLoaded(fileName.Value);
    }

    private void OnCopy()
    {
        if (ActiveItem is null) return;

        // Switching from Cut to Copy starts a fresh list. Repeated Copy calls keep adding to the
        // existing list, so several items can be pasted together.
        if (_cutCopyMode == CutCopyMode.Cut)
        {
            // If we were performing a cut operation and are now copying instead
            // clear the items we selected when cutting
            _cutOrCopiedItems.Clear();
        }

        _cutCopyMode = CutCopyMode.Copy;
        _cutOrCopiedItems.Add(ActiveItem);
    }

    private void OnCut()
    {
        if (ActiveItem is null) return;

        // Mirror of OnCopy: switching from Copy to Cut starts a fresh list, while repeated Cut
        // calls accumulate.
        if (_cutCopyMode == CutCopyMode.Copy)
        {
            // If we were performing a copy operation and are now cutting instead
            // clear the items we selected when copying
            _cutOrCopiedItems.Clear();
        }

        _cutCopyMode = CutCopyMode.Cut;
        _cutOrCopiedItems.Add(ActiveItem);
    }
}
