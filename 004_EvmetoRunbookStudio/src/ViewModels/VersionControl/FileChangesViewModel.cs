/*
 * Group view model for the version-control "Changes" panel. One published stream of every changed
 * entry in the repository (unaltered entries excluded) feeds two things: a sorted list of row view
 * models with conflicts left out, and ChangeCount. The row list's IsSelected flags feed
 * SelectedCount. SelectedCount in turn drives the three-state AllSelected flag, the commit help
 * text and whether Commit is enabled. The panel is visible only when the licence is not a starter
 * version and the changes are fully merged. Commit stages the selected paths and then either
 * amends the last commit or opens the commit dialog.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class FileChangesViewModel : GroupViewModel
    {
        /// <summary>
        /// Collects subscriptions and helpers so that Dispose can release them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new();
        private readonly ObservableAsPropertyHelper<int> _changeCount;
        private readonly ReadOnlyObservableCollection<FileChangeViewModel> _changedFiles;
        private readonly ObservableAsPropertyHelper<string> _commitHelp;
        private readonly IDialogService _dialogService;
        private readonly ObservableAsPropertyHelper<bool> _isDetachedHead;
        private readonly ObservableAsPropertyHelper<bool> _isLicensed;
        private readonly ObservableAsPropertyHelper<bool> _isMerged;
        private readonly ILicenseService _licenseService;
        private readonly ObservableAsPropertyHelper<GitBranch> _head;
        private readonly ObservableAsPropertyHelper<int> _selectedCount;
        private readonly ITeamService _teamService;
        private readonly IDocumentManager _documentManager;
        /// <summary>
        /// true means every change is selected, false means none, and null means a mix.
        /// </summary>
        private bool? _allSelected;
        private bool _isAmending;

        public FileChangesViewModel(
            IDialogService dialogService,
            IDocumentManager documentManager,
            ILicenseService licenseService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory) : base(messageService)
        {
            _dialogService = EnsureArg.IsNotNull(dialogService);
            _licenseService = EnsureArg.IsNotNull(licenseService);
            _teamService = EnsureArg.IsNotNull(teamService);
            _documentManager = EnsureArg.IsNotNull(documentManager);
            EnsureArg.IsNotNull(viewModelFactory);

            Icon = Glyphs.CommitLarge;

            _head = this.WhenAnyValue(x => x._teamService.Branches.Head)
                        .ToProperty(this, x => x.Head)
                        .DisposeWith(_cleanUp);

            // Switched to the main thread scheduler because the value is bound to UI.
            _isDetachedHead = this.WhenAnyValue(x => x._teamService.Branches.Head.IsDetached)
                            .ToProperty(this, x => x.IsDetachedHead, scheduler: RxSchedulers.MainThreadScheduler)
                            .DisposeWith(_cleanUp);

            // Publish shares one upstream subscription between the row list and the count. Nothing
            // flows until Connect is called after both are attached.
            var changes = _teamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered).Publish();
            // Conflict entries get no row. Each remaining entry becomes a row view model through
            // the factory, and rows are sorted by relative path. Bind's 25 is DynamicData's reset
            // threshold: a batch of more than 25 changes resets the bound collection instead of
            // applying the changes one by one. DisposeMany disposes rows as they are removed.
            changes.Filter(x => !x.IsConflict()).Transform(viewModelFactory.FileChangeViewModel)
            .Sort(SortExpressionComparer<FileChangeViewModel>.Ascending(x => x.RelativePath))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _changedFiles, 25)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

            // This counts the published stream before the conflict filter, so conflict entries are
            // included in ChangeCount even though they have no row.
            changes
                        .ForAggregation()
                        .Count()
                        .ToProperty(this, x => x.ChangeCount, out _changeCount, scheduler: RxSchedulers.MainThreadScheduler)
                        .DisposeWith(_cleanUp);

            // Subscription must occur after aggregations are set up - per docs
            changes.Connect().DisposeWith(_cleanUp);


            // SelectAll is created before the selection count because its IsExecuting stream is
            // used by BufferIf below.
            SelectAll = ReactiveCommand.Create(OnSelectAll);

            // AutoRefresh re-runs the filter whenever a row's IsSelected changes. BufferIf holds
            // those changes while SelectAll runs, so toggling many rows produces one count update
            // instead of one per row.
            _selectedCount = ChangedFiles.ToObservableChangeSet()
                                    .AutoRefresh(x => x.IsSelected)
                                    .BufferIf(SelectAll.IsExecuting)
                                    .Filter(x => x.IsSelected)
                                    .ForAggregation()
                                    .Count()
                                    .ToProperty(this, x => x.SelectedCount, scheduler: RxSchedulers.MainThreadScheduler)
                                    .DisposeWith(_cleanUp);

            _isMerged = this.WhenAnyValue(x => x._teamService.Changes.IsFullyMerged)
                            .ToProperty(this, x => x.IsMerged, scheduler: RxSchedulers.MainThreadScheduler);

            this.WhenAnyValue(x => x.SelectedCount)
                .Subscribe(OnSelectedCountChanged);

            // A null licence status gives false, because null == false is false. Only a known
            // non-starter licence counts as licensed.
            _isLicensed = this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
                              .Select(x => x?.IsStarterVersion == false)
                              .ToProperty(this, x => x.IsLicensed)
                              .DisposeWith(_cleanUp);

            this.WhenAnyValue(
                    x => x.IsLicensed,
                    x => x.IsMerged,
                    (isLicensed, isMerged) => isLicensed && isMerged)
                .BindTo(this, x => x.IsVisible)
                .DisposeWith(_cleanUp);

            // The arguments are ignored. BuildCommitHelp reads SelectedCount and IsAmending from
            // the properties directly.
            _commitHelp = this.WhenAnyValue(x => x.SelectedCount, x => x.IsAmending)
                        .Select(_ => BuildCommitHelp())
                        .ToProperty(this, x => x.CommitHelp, scheduler: RxSchedulers.MainThreadScheduler);

            // For example, three changes give a DisplayName of "Changes (3)".
            this.WhenAnyValue(x => x.ChangeCount)
                .Select(x => $"Changes ({x})")
                .BindTo(this, x => x.DisplayName);

            var hasHead = this.WhenAnyValue(x => x.Head)
                              .SelectNotNull();
            var hasChanges = this.WhenAnyValue(x => x.ChangeCount)
                                 .SelectNotZero();

            // Enabled only when the change-count condition and the head condition both currently
            // report true.
            DiscardAll = ReactiveCommand.CreateFromTask(OnDiscardAll, hasChanges.CombineLatest(hasHead, (x, y) => x && y));


            var hasSelectedItems = this.WhenAnyValue(x => x.SelectedCount).Select(x => x != 0);

            // Requires at least one selected row together with the head condition.
            Commit = ReactiveCommand.Create(OnCommit, hasSelectedItems.CombineLatest(hasHead, (x, y) => x && y));

        }

        public bool? AllSelected
        {
            get => _allSelected;
            set => this.RaiseAndSetIfChanged(ref _allSelected, value);
        }

        public int ChangeCount => _changeCount.Value;

        public ReadOnlyObservableCollection<FileChangeViewModel> ChangedFiles => _changedFiles;
        public ReactiveCommand<Unit, Unit> Commit { get; }

        public string CommitHelp => _commitHelp.Value;

        public ReactiveCommand<Unit, Unit> DiscardAll { get; }

        public GitBranch Head => _head.Value;

        public bool IsAmending
        {
            get => _isAmending;
            set => this.RaiseAndSetIfChanged(ref _isAmending, value);
        }

        public bool IsDetachedHead => _isDetachedHead.Value;

        public bool IsLicensed => _isLicensed.Value;

        public bool IsMerged => _isMerged.Value;

        public ReactiveCommand<Unit, Unit> SelectAll { get; }

        public int SelectedCount => _selectedCount.Value;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }


        private string BuildCommitHelp()
        {
            // The zero-selection message takes priority over the amending message.
            if (SelectedCount == 0)
            {
                return "Select files to commit";
            }

            if (IsAmending)
            {
                return "Amend previous commit";
            }

            // For example, 1 selected file gives "Commit changes to 1 file", and 3 give "Commit
            // changes to 3 files".
            return $"Commit changes to {SelectedCount} file{(SelectedCount == 1 ? "" : "s")}";
        }

        /// <summary>
        /// Recommits with the last commit's own message and the amend flag set. If there is no last
        /// commit, it returns and IsAmending stays set. IsAmending is cleared only after the commit
        /// call returns.
        /// </summary>
        private void OnAmend()
        {
            try
            {
                var lastCommit = _teamService.Changes.GetLastCommit().ValueOrDefault();

                if (lastCommit is null)
                {
                    return;
                }

                _teamService.Changes.Commit(lastCommit.Message, true);
                IsAmending = false;
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// The selected paths are staged first, so both the amend path and the commit dialog work
        /// on the staged selection.
        /// </summary>
        private void OnCommit()
        {
            var selectedItems = ChangedFiles
                        .Where(x => x.IsSelected)
                        .Select(x => x.RelativePath)
                        .ToList();

            _teamService.Changes.Stage(selectedItems);

            // Amending reuses the previous message, so the commit dialog is skipped.
            if (IsAmending)
            {
                OnAmend();
                return;
            }

            _dialogService.ShowCommitChangesDialog();
        }

        private async Task OnDiscardAll()
        {
            if (ShowYesOrNo("Are you sure you want to discard all changes?") == MessageBoxResult.No)
            {
                return;
            }

            // If discarding fails, the error is shown and the reload is skipped. Documents are
            // reloaded only after the working tree has been reset.
            try
            {
                _teamService.Changes.DiscardAllChanges();
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
                return;
            }

            await _documentManager.ReloadAllTrackedDocumentsAsync(false);
        }

        /// <summary>
        /// Selects every row if none are selected, and otherwise clears them all. For example, 2 of
        /// 5 selected leads to all 5 cleared. With no rows, All returns true and the loop does
        /// nothing.
        /// </summary>
        private void OnSelectAll()
        {
            var newValue = _changedFiles.All(x => !x.IsSelected);

            foreach (var vm in _changedFiles)
            {
                vm.IsSelected = newValue;
            }
        }

        /// <summary>
        /// Compares against the total change count before checking for zero. For example, with 5
        /// changes, 5 selected gives true, 0 gives false and 2 gives null.
        /// </summary>
        private void OnSelectedCountChanged(int value)
        {
            if (value == ChangeCount)
            {
                AllSelected = true;
            }
            else if (value == 0)
            {
                AllSelected = false;
            }
            else
            {
                AllSelected = null;
            }
        }
    }
}
