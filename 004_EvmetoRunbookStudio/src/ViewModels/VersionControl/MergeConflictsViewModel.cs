/*
 * Shows the merge conflicts among the team service's working changes as a list of per-conflict
 * view models sorted by relative path. It also keeps counts of all conflicts and of resolved ones,
 * and offers commands to abort or commit the merge. One published stream of conflicting changes
 * feeds both the list and the conflict count. The group is visible only when the license is not
 * the starter version and the merge is not complete. Committing is enabled only while no conflicts
 * remain.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class MergeConflictsViewModel : GroupViewModel
{
    private readonly ReadOnlyObservableCollection<MergeConflictViewModel> _mergeConflicts;
    private readonly ObservableAsPropertyHelper<int> _conflictCount;
    private readonly ObservableAsPropertyHelper<int> _resolvedCount;
    private readonly ObservableAsPropertyHelper<bool> _isLicensed;
    private readonly ObservableAsPropertyHelper<bool> _isMerged;
    private readonly ILicenseService _licenseService;
    private readonly ITeamService _teamService;
    private readonly CompositeDisposable _cleanUp = [];

    public MergeConflictsViewModel(ILicenseService licenseService,
                                   IMessageService messageService,
                                   ITeamService teamService,
                                   IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        _teamService = EnsureArg.IsNotNull(teamService);
        _licenseService = EnsureArg.IsNotNull(licenseService);
        _= EnsureArg.IsNotNull(viewModelFactory);

        Icon = Glyphs.WarningLarge;

        // Publish shares a single subscription to the service's conflict changes between the list
        // and the count; nothing flows until Connect is called.
        var changeSet = _teamService.Changes.Connect(x => x.IsConflict()).Publish();
        changeSet
            .Transform(viewModelFactory.MergeConflictViewModel)
            .Sort(SortExpressionComparer<MergeConflictViewModel>.Ascending(x => x.RelativePath))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _mergeConflicts)
            .Subscribe()
            .DisposeWith(_cleanUp);

        changeSet.ForAggregation()
            .Count()
            .ToProperty(this, x => x.ConflictCount, out _conflictCount, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        // Connecting only after both consumers have subscribed ensures that each of them receives
        // the initial set of conflicts.
        changeSet.Connect()
                 .DisposeWith(_cleanUp);

        // AutoRefresh re-runs the filter whenever an item's IsResolved changes. For example, with
        // 3 conflicts of which 2 are marked resolved, ResolvedCount becomes 2.
        MergeConflicts.ToObservableChangeSet()
                      .AutoRefresh(x => x.IsResolved)
                      .Filter(x => x.IsResolved)
                      .ForAggregation()
                      .Count()
                      .ToProperty(this, x => x.ResolvedCount, out _resolvedCount, scheduler: RxSchedulers.MainThreadScheduler)
                      .DisposeWith(_cleanUp);

        // Observe the IsFullyMerged property
        this.WhenAnyValue(x => x._teamService.Changes.IsFullyMerged)
            .ToProperty(this, x => x.IsMerged, out _isMerged, scheduler: RxSchedulers.MainThreadScheduler);

        // A null license status yields false, as does a starter version; only a known non-starter
        // status counts as licensed.
        this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
            .Select(x => x?.IsStarterVersion == false)
            .ToProperty(this, x => x.IsLicensed, out _isLicensed)
            .DisposeWith(_cleanUp);

        // Visibility is not visible if not licensed or if there's no changes to merge
        this.WhenAnyValue(x => x.IsLicensed, x => x.IsMerged, (isLicensed, isMerged) => isLicensed && !isMerged)
            .BindTo(this, x => x.IsVisible)
            .DisposeWith(_cleanUp);

        // The group title carries the live count, for example "Merge Conflicts (3)".
        this.WhenAnyValue(x => x.ConflictCount)
            .Select(x => $"Merge Conflicts ({x})")
            .BindTo(this, x => x.DisplayName);

        AbortMerge = ReactiveCommand.Create(OnAbortMerge);
        // The file changes pane is activated after every abort run, including when the reset
        // failed, because OnAbortMerge catches its own errors.
        AbortMerge.ObserveOnMainThread()
                  .Subscribe(_ => messageService.ActivateFileChangesViewPane());

        var observeConflictCount = this.WhenAnyValue(x => x.ConflictCount)
                                       .Select(x => x == 0);
        // CommitMerge can run only when ConflictCount is 0.
        CommitMerge = ReactiveCommand.Create(OnCommitMerge, observeConflictCount);
    }

    /// <summary>
    /// Abort the current merge, resetting the changes to HEAD.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AbortMerge { get; }

    /// <summary>
    /// Commit the current merge.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommitMerge { get; }

    /// <summary>
    /// The number of conflicts.
    /// </summary>
    public int ConflictCount => _conflictCount.Value;

    /// <summary>
    /// Whether the license is valid for this feature.
    /// </summary>
    public bool IsLicensed => _isLicensed.Value;

    /// <summary>
    /// If the merge is complete.
    /// </summary>
    public bool IsMerged => _isMerged.Value;

    /// <summary>
    /// The list of merge conflicts.
    /// </summary>
    public ReadOnlyObservableCollection<MergeConflictViewModel> MergeConflicts => _mergeConflicts;

    /// <summary>
    /// The number of resolved conflicts.
    /// </summary>
    public int ResolvedCount => _resolvedCount.Value;

    /// <summary>
    /// This class's own subscriptions are released before the base class is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private void OnAbortMerge()
    {
        try
        {
            // HardReset discards the merge state. A RunbookStudioException is reported to the
            // user; any other exception propagates out of the command.
            _teamService.Changes.HardReset();
        }
        catch (RunbookStudioException ex)
        {
            ShowError($"Failed to abort merge. {ex.Message}");
        }
    }

    private void OnCommitMerge()
    {
        try
        {
            // A RunbookStudioException from the commit is shown as an error message; any other
            // exception propagates out of the command.
            _teamService.Changes.CommitMerge();
        }
        catch (RunbookStudioException ex)
        {
            ShowError($"Failed to commit merge. {ex.Message}");
        }
    }
}
