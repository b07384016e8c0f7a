/*
 * Tracks the runbook documents open in the studio and the list of recently used files. It opens
 * runbooks from disk or from database content, and saves, reloads and closes them. Documents live
 * in a SourceList, and a throttled subscription makes newly added documents active. Each change of
 * ActiveDocument deactivates the previous document and activates the new one. The head branch
 * reported by the team service is watched, and each branch switch after the first one reloads
 * tracked documents that have no unsaved changes. Recent files sit in a second list that is
 * written as JSON under TargetDir after every change, and Initialize reads that list back.
 */
using System.Data.Common;
using System.IO;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using DynamicData;
using DynamicData.Kernel;

using EnsureThat;

using FluentResults;

using FluentValidation;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Helpers;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;

using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Open documents are handed to _cleanUp by Open and taken out again by RemoveDocument, so
/// disposing the manager also disposes every document still open.
/// </summary>
public class DocumentManager : ServiceBase, IDocumentManager, IGuardClose, IClose
{
    /// <summary>
    /// Backs ActiveBranch: the first branch whose IsHead is true, or null when there is none.
    /// </summary>
    private readonly ObservableAsPropertyHelper<GitBranch?> _activeBranch;

    private readonly CompositeDisposable _cleanUp;

    private readonly IDialogService _dialogService;

    /// <summary>
    /// Mutable source behind Documents; only Open adds to it and only RemoveDocument removes from
    /// it.
    /// </summary>
    private readonly SourceList<IDocumentViewModel> _documents = new();

    /// <summary>
    /// Kept in insertion order; AddOrUpdate moves an updated entry to the end, and that order is
    /// what SaveRecentFileList writes.
    /// </summary>
    private readonly SourceList<RecentFileInfo> _recentFiles = new();

    private readonly IFileService _fileService;

    private readonly IRunbookSerializer _runbookSerializer;

    private readonly ITeamService _teamService;

    private readonly IViewModelFactory _viewModelFactory;
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;

    /// <summary>
    /// Remembers the last activated document so OnActiveDocumentChanged can deactivate it once
    /// another document becomes active.
    /// </summary>
    private IDocumentViewModel? _previousDocument;

    public DocumentManager(
        string targetDir,
        IDbContextFactory<AutomationDbContext> dbContextFactory,
        IDialogService dialogService,
        IFileService fileService,
        IMessageService messageService,
        ITeamService teamService,
        IRunbookSerializer runbookSerializer,
        IViewModelFactory viewModelFactory) : base(messageService)
    {
        TargetDir = Ensure.String.IsNotNullOrEmpty(targetDir, nameof(targetDir));
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory, nameof(dbContextFactory));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        Documents = _documents.AsObservableList();
        RecentFiles = _recentFiles.AsObservableList();

        // Throttle lets a change set through only after 100 ms without further changes, so when
        // documents are added in quick succession only the last change set reaches OnItemAdded and
        // its document becomes active; ObserveOn puts that assignment on the UI thread.
        var documentsDisposable = Documents.Connect()
                                           .Throttle(TimeSpan.FromMilliseconds(100))
                                           .ObserveOn(RxSchedulers.MainThreadScheduler)
                                           .OnItemAdded(x => ActiveDocument = x)
                                           .Subscribe();

        _activeBranch = _teamService.Branches.Connect(x => x.IsHead)
                                    .ToCollection()
                                    .Select(x => x.FirstOrDefault())
                                    .ToProperty(this, x => x.ActiveBranch);

        this.WhenAnyValue(x => x.ActiveDocument)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => OnActiveDocumentChanged());

        // WhenAnyValue emits the current branch at subscription, and Skip(1) drops the first
        // non-null value, so the branch present at startup causes no reload; SelectMany runs one
        // async reload per later switch.
        this.WhenAnyValue(x => x.ActiveBranch)
            .WhereNotNull()
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SelectMany(async _ => await OnBranchChangedAsync())
            .Subscribe();

        // Disposing this container releases both lists, the branch property helper and the
        // document subscription; Open and RemoveDocument add and remove documents here at run
        // time.
        _cleanUp = new CompositeDisposable
        {
            _documents,
            _recentFiles,
            _activeBranch,
            documentsDisposable
        };
    }

    public GitBranch? ActiveBranch => _activeBranch.Value;

    private string TargetDir { get; }

    private IDocumentViewModel? _activeDocument;

    public IDocumentViewModel? ActiveDocument
    {
        get => _activeDocument;
        // Raises a change only when the reference differs, so assigning the already active
        // document does not run OnActiveDocumentChanged again.
        set => this.RaiseAndSetIfChanged(ref _activeDocument, value);
    }

    public void AddOrUpdate(RecentFileInfo item)
    {
        // Paths match case-insensitively: with "C:\Rb\A.ps1" stored and "c:\rb\a.ps1" passed in,
        // the old entry is removed and the new item is appended at the end.
        var found = _recentFiles.Items.FirstOrDefault(x => x.FilePath.Equals(item.FilePath, StringComparison.OrdinalIgnoreCase));
        if (found != null)
        {
            _recentFiles.Remove(found);
        }

        _recentFiles.Add(item);
        // Every change to the list is persisted at once.
        SaveRecentFileList();
    }

    public void ClearUnpinnedDocuments()
    {
        // Materialised first so RemoveMany does not change the list while it is still being
        // enumerated.
        var unpinnedFiles = _recentFiles.Items.Where(x => !x.IsPinned).ToList();
        _recentFiles.RemoveMany(unpinnedFiles);
        SaveRecentFileList();
    }

    public void CloseAllButThis(IDocumentViewModel document)
    {
        // A snapshot is taken because a successful TryClose removes the document from _documents;
        // documents that decline to close stay open.
        foreach (var other in _documents.Items.Where(x => x != document).ToList())
        {
            try
            {
                TryClose(other);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrowing ends the loop, so documents after the failing one are not asked to
                // close.
                throw;
            }
        }
    }

    /// <summary>
    /// Takes the same snapshot approach as CloseAllButThis; the first exception stops the remaining
    /// closes.
    /// </summary>
    public void CloseAllDocuments()
    {
        foreach (var document in _documents.Items.ToList())
        {
            try
            {
                TryClose(document);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
    }

    public IObservableList<IDocumentViewModel> Documents { get; }

    public void NewGraphPowerShellRunbook() => NewRunbook(AutomationRunbookType.GraphPowerShell);

    public void NewGraphPowerShellWorkflowRunbook() => NewRunbook(AutomationRunbookType.GraphPowerShellWorkflow);

    public void NewPowerShellRunbook() => NewRunbook(AutomationRunbookType.PowerShell);

    public void NewPowerShellWorkflowRunbook() => NewRunbook(AutomationRunbookType.PowerShellWorkflow);

    public void NewPython2Runbook() => NewRunbook(AutomationRunbookType.Python2);

    /// <summary>
    /// Only RunbookStudioException is shown to the user; any other exception propagates. Files are
    /// opened in order, so files that opened before a failure stay open.
    /// </summary>
    public async Task Open()
    {
        try
        {
            var fileNames = _dialogService.ShowOpenRunbookFileDialog();
            await OpenRunbooksAsync(fileNames);
        }
        catch (RunbookStudioException e)
        {
            ShowError(e);
        }
    }

    public void Open(IDocumentViewModel document)
    {
        Ensure.Any.IsNotNull(document, nameof(document));

        // The back-reference is set before the document is added; activation follows later through
        // the throttled subscription in the constructor.
        document.DocumentManager = this;
        _documents.Add(document);
        _cleanUp.Add(document);
    }

    public async Task OpenRunbookAsync(string filePath)
    {
        EnsureArg.IsNotNullOrEmpty(filePath);

        // An already open path is only brought to the front and is not read from disk again.
        var existingDocument = FindDocumentByPath(filePath);
        if (existingDocument.HasValue)
        {
            ActiveDocument = existingDocument.Value;
            return;
        }

        // Thrown before the try block, so this error is not rewrapped by OpenRunbookException.
        if (!_fileService.FileExists(filePath))
        {
            throw ExceptionFactory.RunbookFileNotFoundException(filePath);
        }

        try
        {
            // The overlay is disposed when the block exits, including when deserialization throws.
            using (ShowBusyOverlay("Opening runbook ..."))
            {
                var runbook = await DeserializeRunbookFromFileAsync(filePath);

                // An empty name falls back to the file name: "C:\rb\Cleanup.ps1" gives "Cleanup".
                runbook.Name = runbook.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(filePath));
                var viewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
                viewModel.FilePath = filePath;
                // Called after FilePath is set, so a freshly loaded document starts with no
                // pending changes.
                viewModel.AcceptChanges();

                Open(viewModel);

                UpdateRecentlyOpened(runbook, filePath);
            }
        }
        catch (Exception e)
        {
            // Any failure, including one from the view-model factory, is reported as a
            // RunbookStudioException that names the path.
            throw OpenRunbookException(filePath, e);
        }
    }

    public async Task OpenRunbooksAsync(IEnumerable<string> filePaths)
    {
        Ensure.Any.IsNotNull(filePaths, nameof(filePaths));

        // Opens run one after another, and the first exception stops the rest.
        foreach (var filePath in filePaths)
        {
            await OpenRunbookAsync(filePath);
        }
    }

    public IObservableList<RecentFileInfo> RecentFiles { get; }

    public async Task ReloadAllDocumentsAsync(bool force = false)
    {
        using (ShowBusyOverlay("Reloading Documents"))
        {
            // Untitled documents have no path to reload from and are skipped; documents with
            // unsaved edits are reloaded only when force is true.
            foreach (var document in _documents.Items.Where(x => x.FilePath.IsNotNullOrEmpty()))
            {
                if (!document.IsChanged || force)
                {
                    await document.ReloadAsync();
                }
            }
        }
    }

    public IEnumerable<IDocumentViewModel> GetTrackedDocuments()
    {
        // Without an active repository nothing counts as tracked. Otherwise the result is a lazy
        // query, evaluated when it is enumerated.
        if (_teamService.ActiveRepository != null)
        {
            return _documents.Items
                         .Where(x => !string.IsNullOrEmpty(x.FilePath) && _teamService.Changes.IsTracked(x.FilePath));
        }

        return Array.Empty<IDocumentViewModel>();
    }

    public async Task ReloadAllTrackedDocumentsAsync(bool force = false)
    {
        using (ShowBusyOverlay("Reloading Documents"))
        {
            foreach (var document in GetTrackedDocuments())
            {
                if (!document.IsChanged || force)
                {
                    await document.ReloadAsync();
                }
            }
        }
    }

    /// <summary>
    /// A path with no matching open document is ignored.
    /// </summary>
    public async Task ReloadDocumentAsync(string filePath, bool force = false)
    {
        var document = FindDocumentByPath(filePath);
        if (document.HasValue)
        {
            await ReloadDocumentAsync(document.Value, force);
        }
    }

    public void Remove(RecentFileInfo item)
    {
        _recentFiles.Remove(item);
        SaveRecentFileList();
    }

    public void Save(IDocumentViewModel document)
    {
        Ensure.Any.IsNotNull(document, nameof(document));

        // InvokeCommand runs the document's Save command once, and only when the command's
        // CanExecute allows it; the command itself does the writing.
        Observable.Return(Unit.Default)
                  .InvokeCommand(document.Save);
    }

    public void SaveAll()
    {
        // Only documents with unsaved changes are saved, and each save goes through the command as
        // in Save.
        foreach (var document in _documents.Items.Where(x => x.IsChanged))
        {
            Save(document);
        }
    }

    public void SaveAs(IDocumentViewModel document)
    {
        Ensure.Any.IsNotNull(document, nameof(document));

        Observable.Return(Unit.Default)
                  .InvokeCommand(document.SaveAs);
    }

    public void TryClose(IDocumentViewModel document)
    {
        Ensure.Any.IsNotNull(document, nameof(document));

        // The document decides whether it may close and answers through the callback; a false
        // answer leaves it open and active.
        document.CanClose(canClose =>
       {
           if (!canClose)
           {
               return;
           }

           // The document is deactivated before removal. RemoveDocument also disposes it through
           // _cleanUp, and ActiveDocument is cleared only when no documents remain.
           document.Deactivate(true);
           RemoveDocument(document);

           if (!Documents.Items.Any())
           {
               ActiveDocument = null;
           }
       });
    }

    public void TryCloseAllDocuments()
    {
        foreach (var document in _documents.Items.ToList())
        {
            TryClose(document);
        }
    }

    public void UpdateRecentlySaved(IRunbookViewModel viewModel)
    {
        Ensure.Any.IsNotNull(viewModel, nameof(viewModel));

        var path = viewModel.FilePath;
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // An existing entry is reused unchanged. A new entry records now as LastModified and takes
        // LastOpened from the file's last access time. Either way, AddOrUpdate then moves it to
        // the end.
        var item = FindByPath(path)
                   ?? new RecentFileInfo(path)
                   {
                       RunbookType = viewModel.RunbookType,
                       LastOpened = _fileService.GetLastAccessTime(path),
                       LastModified = DateTime.Now,
                       Name = viewModel.RunbookName
                   };

        AddOrUpdate(item);
    }

    public RecentFileInfo? FindByPath(string filePath)
    {
        return _recentFiles.Items.FirstOrDefault(x => x.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase));
    }

    public Optional<IDocumentViewModel> FindDocumentByPath(string filePath)
    {
        // Matching ignores case. The match, or its absence, is wrapped in an Optional, and callers
        // check HasValue before reading Value.
        return Optional.Some(_documents.Items.FirstOrDefault(x => filePath.EqualsIgnoreCase(x.FilePath)));
    }

    public void Initialize()
    {
        // Same file name that SaveRecentFileList writes.
        var recentFileJsonPath = Path.Combine(TargetDir, "MostRecentFiles.json");
        if (!_fileService.FileExists(recentFileJsonPath))
        {
            return;
        }

        var fileJson = _fileService.ReadAllText(recentFileJsonPath);
        // A JSON body that deserializes to null produces an empty sequence instead of an
        // exception.
        var recentFiles = JsonConvert.DeserializeObject<List<RecentFileInfo>>(fileJson) ?? Enumerable.Empty<RecentFileInfo>();
        // Entries whose files no longer exist are dropped from memory. The JSON file keeps them
        // until the next save rewrites it.
        foreach (var fileInfo in recentFiles.Where(x => _fileService.FileExists(x.FilePath)))
        {
            _recentFiles.Add(fileInfo);
        }
    }

    public bool IsDocumentOpen(string path)
    {
        // Case-insensitive match against the FilePath of each open document.
        return _documents.Items.Any(x => path.Equals(x.FilePath, StringComparison.InvariantCultureIgnoreCase));
    }

    public void NewRunbook(AutomationRunbookType runbookType)
    {
        // Counts open documents without a path: none gives "Untitled", one gives "Untitled-1", and
        // two give "Untitled-2".
        var untitledCount = Documents.Items.Count(x => x.FilePath.IsNullOrEmpty());
        var filePath = untitledCount == 0 ? "Untitled" : $"Untitled-{untitledCount}";
        var viewModel = _viewModelFactory.CreateRunbookViewModel(runbookType, filePath);
        viewModel.DocumentManager = this;
        // Marked changed so the new runbook counts as unsaved and SaveAll includes it.
        viewModel.MarkChanged(true);
        Open(viewModel);
    }

    public async Task<Result> OpenRunbookAsync(AutomationRunbook runbook)
    {
        try
        {

            // A fresh context per call, disposed when the method exits; AsNoTracking keeps the
            // read out of change tracking.
            await using AutomationDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            AutomationRunbookContent? content = dbContext.RunbookContents.AsNoTracking().FirstOrDefault(c => c.RunbookId == runbook.Id);
            if (content == null)
            {
                // Missing content returns a failed Result instead of throwing; the message uses
                // the runbook's name.
                return Result.Fail("No content found for runbook with id " + runbook.Name);
            }

            var localRunbook = await _runbookSerializer.DeserializeRunbookAssetAsync(content);
            var viewModel = _viewModelFactory.CreateRunbookViewModel(localRunbook);
            // Display name combines runbook and account, for example "Backup (Prod)". No FilePath
            // is set, so the document is not added to recent files and path-based reloads skip it.
            viewModel.DisplayName = $"{runbook.Name} ({runbook.Account.Name})";
            viewModel.RunbookAsset = runbook;
            Open(viewModel);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed Result carrying its message, so callers must check
            // the Result.
            return Result.Fail("Failed to open runbook. " + ex.Message);
        }


    }

    public async Task<Result> OpenRunbookDraftAsync(AutomationRunbook runbook)
    {
        try
        {
            await using AutomationDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Same flow as OpenRunbookAsync(AutomationRunbook), but it reads the draft row for the
            // runbook.
            AutomationRunbookDraft? draft = dbContext.RunbookDrafts.AsNoTracking().FirstOrDefault(c => c.RunbookId == runbook.Id);
            if (draft == null)
            {
                return Result.Fail("No content found for runbook with id " + runbook.Name);
            }

            var localRunbook = await _runbookSerializer.DeserializeRunbookAssetAsync(draft);
            var viewModel = _viewModelFactory.CreateRunbookViewModel(localRunbook);
            viewModel.DisplayName = $"{runbook.Name} ({runbook.Account.Name})";
            viewModel.RunbookAsset = runbook;
            Open(viewModel);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail("Failed to open runbook. " + ex.Message);
        }


    }

    public void OpenRunbook(string filePath)
    {
        EnsureArg.IsNotNullOrEmpty(filePath);

        // Unlike OpenRunbookAsync, an already open path or a missing file returns silently,
        // without activating anything or throwing.
        if (IsDocumentOpen(filePath) || !_fileService.FileExists(filePath))
        {
            return;
        }

        try
        {
            var runbook = DeserializeRunbookFromFile(filePath);

            runbook.Name = runbook.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(filePath));
            var viewModel = _viewModelFactory.CreateRunbookViewModel(runbook);
            viewModel.FilePath = filePath;
            viewModel.AcceptChanges();

            Open(viewModel);
            UpdateRecentlyOpened(runbook, filePath);
        }
        catch (Exception e)
        {
            throw OpenRunbookException(filePath, e);
        }
    }

    public async Task<bool> ReloadDocumentAsync(IDocumentViewModel document, bool force = false)
    {
        Ensure.Any.IsNotNull(document, nameof(document));

        // Returns false to tell the caller that unsaved edits blocked the reload; force overrides
        // this.
        if (document.IsChanged && !force)
        {
            return false;
        }

        using (ShowBusyOverlay("Reloading Document"))
        {
            await document.ReloadAsync();
            return true;
        }
    }

    public void UpdateRecentlyOpened(IRunbook runbook, string filePath)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        // An existing entry is kept as is. A new one records now as LastOpened and takes
        // LastModified from the file's last write time.
        var item = FindByPath(filePath)
                   ?? new RecentFileInfo(filePath)
                   {
                       Name = runbook.Name,
                       LastOpened = DateTime.Now,
                       RunbookType = runbook.RunbookType,
                       LastModified = _fileService.GetLastWriteTime(filePath)
                   };

        AddOrUpdate(item);
    }

    public void UpdateRecentlySaved(IRunbook runbook, string filePath)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        // Same as the IRunbookViewModel overload, but with the name, type and path passed in
        // directly.
        var item = FindByPath(filePath)
                   ?? new RecentFileInfo(filePath)
                   {
                       Name = runbook.Name,
                       LastModified = DateTime.Now,
                       RunbookType = runbook.RunbookType,
                       LastOpened = _fileService.GetLastAccessTime(filePath)
                   };

        AddOrUpdate(item);
    }

    protected override void Dispose(bool disposing)
    {
        // Also disposes every document still open, because Open added each one to _cleanUp.
        _cleanUp.Dispose();

        base.Dispose(disposing);
    }

    private IRunbook DeserializeRunbookFromFile(string filePath)
    {
        return _runbookSerializer.DeserializeFromFile(filePath);
    }

    private async Task<IRunbook> DeserializeRunbookFromFileAsync(string filePath)
    {
        return await _runbookSerializer.DeserializeFromFileAsync(filePath);
    }

    private void OnActiveDocumentChanged()
    {
        // The previous document is deactivated only when a different document took its place;
        // setting ActiveDocument to null also deactivates it.
        if (_previousDocument != null && _previousDocument != ActiveDocument)
        {
            _previousDocument.Deactivate(false);
        }

        ActiveDocument?.Activate();
        _previousDocument = ActiveDocument;
    }

    private async Task<Unit> OnBranchChangedAsync()
    {
        await ReloadAllTrackedDocumentsAsync();
        return Unit.Default;
    }

    private static RunbookStudioException OpenRunbookException(string filePath, Exception cause)
    {
        // The cause's message is appended after the path, giving one readable error for the
        // dialog.
        return new($"Failed to open runbook at '{filePath}'. {cause.Message.EnsureSentenceStartsWithUpper()}");
    }

    private void RemoveDocument(IDocumentViewModel document)
    {
        _documents.Remove(document);
        // CompositeDisposable.Remove disposes the document it removes, so a closed document is
        // released here rather than when the manager is disposed.
        _cleanUp.Remove(document);
    }

    private void SaveRecentFileList()
    {
        var recentFileJsonPath = Path.Combine(TargetDir, "MostRecentFiles.json");
        // Written in the current list order, which Initialize restores on the next load.
        var recentFilesString = JsonConvert.SerializeObject(_recentFiles.Items);
        _fileService.WriteAllText(recentFileJsonPath, recentFilesString);
    }

    private void ShowError(Exception e)
    {
        _dialogService.ShowError(e);
    }
    
    public void TryClose(bool? dialogResult = null)
    {
        // The main window closes only when CanClose reports that every document closed.
        CanClose(canClose =>
                 {
                     if (canClose)
                     {
                         Application.Current.MainWindow?.Close();
                     }
                 });
    }

    public void CanClose(Action<bool> callback)
    {
        Ensure.Any.IsNotNull(callback, nameof(callback));

        // Each document is asked to close in turn; documents that decline remain in _documents.
        foreach (var document in _documents.Items.ToList())
        {
            TryClose(document);
        }

        // Reports true only when no documents remain, so one refusal keeps the application open.
        callback.Invoke(_documents.Count == 0);
    }

}
