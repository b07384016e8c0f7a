/*
 * Shows a dialog listing the local branches of the team service and the commit history of the
 * selected branch. Selection changes cascade: picking a branch reloads `_allCommits`, and each
 * reload selects the newest commit. The selected commit then produces a fresh `CommitDetails` view
 * model. The `Revert` signals from all current commit summaries are merged into one stream, and
 * each signal reverts that summary's commit through the team service. `_cleanUp` releases the
 * commit list and both binding subscriptions when the view model is disposed.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Binding;

using EnsureThat;

using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitHistoryViewModel : DialogWindowBase
{
    private readonly ITeamService _teamService;
    
    /// <summary>
    /// Raw commits of the selected branch; `RefreshCommits` replaces its whole content on every
    /// branch change.
    /// </summary>
    private SourceList<GitCommit> _allCommits = new();

    private CompositeDisposable _cleanUp;

    public GitHistoryViewModel(IMessageService messageService,
                               ITeamService teamService,
                               IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        _teamService = Ensure.Any.IsNotNull(teamService);
        Ensure.Any.IsNotNull(viewModelFactory);

        var sorter = SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName);
        // Detached HEAD is excluded so only named branches can be picked. Every change re-selects
        // the head branch, or the first branch when none is head; the selection becomes null if no
        // branch remains.
        IDisposable subscription = _teamService.Branches.Local
            .Connect(branch => !branch.IsDetached)
            .Sort(sorter)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _branches)
            .Subscribe(_ => SelectedBranch = Branches.FirstOrDefault(x => x.IsHead) ?? Branches.FirstOrDefault());

        // Sorting by `CommittedOn` descending puts the newest commit first, which is the one
        // selected after each change. `DisposeMany` disposes summary view models as they leave the
        // list.
        IDisposable commitsSubscription = _allCommits
            .Connect()
            .Sort(SortExpressionComparer<GitCommit>.Descending(x => x.CommittedOn))
            .Transform(viewModelFactory.GitCommitSummaryViewModel)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _commits)
            .DisposeMany()
            .ToCollection()
            .Subscribe(x => SelectedCommit = x.FirstOrDefault());

        // This must follow the `Bind` above, since `Commits` wraps `_commits` only after binding.
        // Every collection change rebuilds the merged `Revert` stream, and `Switch` drops the
        // previous one, so only summaries currently in the list can trigger a revert.
        IObservable<GitCommitSummaryViewModel> revert = Commits
            .ToObservableChangeSet()
            .AutoRefreshOnObservable(x => x.Revert)
            .Select(_ => WhenAnyReverted())
            .Switch();

        revert.Subscribe(commit => Revert(commit.Commit));

        // A null branch, as when no branches remain, is filtered out and leaves the listed commits
        // unchanged.
        this.WhenAnyValue(x => x.SelectedBranch)
            .WhereNotNull()
            .Subscribe(_ => RefreshCommits());

        // Null selections are skipped, so `CommitDetails` keeps showing the last non-null commit.
        this.WhenAnyValue(x => x.SelectedCommit)
            .WhereNotNull()
            .Select(x => viewModelFactory.GitCommitDetailsViewModel(x.Commit))
            .BindTo(this, x => x.CommitDetails);

        _cleanUp = new CompositeDisposable(_allCommits, subscription, commitsSubscription);
    }

    public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

    public GitCommitDetailsViewModel CommitDetails
    {
        get => _commitDetails;
        set => this.RaiseAndSetIfChanged(ref _commitDetails, value, "CommitDetails");
    }

    public ReadOnlyObservableCollection<GitCommitSummaryViewModel> Commits => _commits;

    public GitBranch SelectedBranch
    {
        get => _selectedBranch;
        set => this.RaiseAndSetIfChanged(ref _selectedBranch, value, nameof(SelectedBranch));
    }

    public GitCommitSummaryViewModel SelectedCommit
    {
        get => _selectedCommit;
        set => this.RaiseAndSetIfChanged(ref _selectedCommit, value, nameof(SelectedCommit));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    private IEnumerable<GitCommit> ListCommitsForSelectedBranch()
    {
        try
        {
            // With no selected branch, the result is an empty list and the history is cleared.
            var commits = SelectedBranch is not null
                            ? _teamService.ListCommits(SelectedBranch)
                            : new List<GitCommit>();

            return commits;
        }
        catch (VersionControlException ex)
        {
            ShowError(ex.Message);
            return Enumerable.Empty<GitCommit>();
        }
    }

    private void RefreshCommits()
    {
        var commits = ListCommitsForSelectedBranch();

        // Clearing and adding inside one `Edit` produces a single change set, so the sort, bind
        // and selection run once per refresh.
        _allCommits.Edit(updater =>
        {
            updater.Clear();
            updater.AddRange(commits);
        });
    }

    private void Revert(GitCommit commit)
    {
        // Failures are shown as an error message and not rethrown, so the revert stream stays
        // subscribed.
        try
        {
            _teamService.Revert(commit);
            ShowInfo($"Commit {commit} reverted successfully.");
        }
        catch (VersionControlException ex)
        {
            ShowError($"Failed to revert {commit}. {ex.Message}");
        }
    }

    /// <summary>
    /// Captures the summaries present at call time; the caller re-invokes this after every
    /// collection change.
    /// </summary>
    private IObservable<GitCommitSummaryViewModel> WhenAnyReverted()
    {
        var commits = Commits
            .Select(x => x.Revert.Select(_ => x));

        return commits.Merge();
    }

    private GitCommitDetailsViewModel _commitDetails;
    private readonly ReadOnlyObservableCollection<GitBranch> _branches;
    private readonly ReadOnlyObservableCollection<GitCommitSummaryViewModel> _commits;
    private GitBranch _selectedBranch;
    private GitCommitSummaryViewModel _selectedCommit;
}
