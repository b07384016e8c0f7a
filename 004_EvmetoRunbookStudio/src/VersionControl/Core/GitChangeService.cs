/*
 * Keeps a live, path-keyed cache of Git file status entries for the team service's active
 * repository, and exposes staged, unstaged and conflicted counts as reactive properties. The
 * constructor builds the cache from RefreshStatus. That method polls the Git client every second
 * on the task pool and clears the cache whenever the active repository changes. A single published
 * connection to the cache feeds all three counts. The staging, discard, reset and commit methods
 * forward to the Git client for the active repository. Their effects reach the cache only on the
 * next poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Kernel;
using EnsureThat;
using NLog;
using ReactiveUI;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitChangeService : ReactiveObject, IGitChangeService, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds the cache, two of the count helpers and the published connection, all released
    /// together in Dispose.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;
    /// <summary>
    /// Keyed by FileStatusEntry.Path through the key selector passed in RefreshStatus, so each path
    /// has at most one entry.
    /// </summary>
    private readonly IObservableCache<FileStatusEntry, string> _all;
    private readonly ObservableAsPropertyHelper<int> _unstagedCount;
    private readonly ObservableAsPropertyHelper<int> _stagedCount;
    private readonly ObservableAsPropertyHelper<int> _conflictedCount;

    /// <summary>
    /// Each timer tick checks this token, so once Dispose cancels it, pending ticks stop calling
    /// Git.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly CancellationToken _cancellationToken;

    private readonly ITeamService _teamService;
    private readonly IGitClient _gitClient;
    /// <summary>
    /// True unless the last tick saw a merge in progress. It is reset to true whenever the active
    /// repository changes.
    /// </summary>
    private bool _isFullyMerged;

    public GitChangeService(ITeamService teamService, IGitClient client)
    {
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _gitClient = Ensure.Any.IsNotNull(client, nameof(client));

        _cancellationTokenSource = new CancellationTokenSource();
        _cancellationToken = _cancellationTokenSource.Token;

        _all = RefreshStatus(RxSchedulers.TaskpoolScheduler)
            .AsObservableCache();

        // Publish lets the three count pipelines share one cache subscription. Nothing flows until
        // connection.Connect() runs in the composite below, after all three pipelines are
        // attached.
        var connection = _all.Connect().Publish();

        // ForAggregation with Count re-emits the number of matching entries after each change set.
        // For example, two staged files of which one is then unstaged moves StagedCount from 2 to
        // 1.
        _stagedCount = connection
            .Filter(x => x.IsStaged())
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.StagedCount);

        _unstagedCount = connection
            .Filter(x => x.IsUnstaged())
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.UnstagedCount);

        // Conflicts are matched by exact status, not by an extension predicate like the two counts
        // above.
        _conflictedCount = connection
            .Filter(x => x.Status == GitFileStatus.Conflicted)
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.ConflictedCount);

        _cleanUp = new CompositeDisposable(
        [
            _all,
            _stagedCount,
            _unstagedCount,
            connection.Connect()
        ]);
    }

    /// <summary>
    /// Subscribers first receive the current contents, then later changes; a null predicate passes
    /// every entry.
    /// </summary>
    public IObservable<IChangeSet<FileStatusEntry, string>> Connect(Func<FileStatusEntry, bool>? predicate = null)
        => _all.Connect(predicate);

    /// <inheritdoc/>
    public GitProfile? Profile { get; set; }

    /// <inheritdoc />
    public GitProfile? ActiveProfile => _teamService.ActiveProfile;

    /// <inheritdoc />
    public GitRepository? ActiveRepository => _teamService.ActiveRepository;

    /// <inheritdoc/>
    public int ConflictedCount
        => _conflictedCount.Value;

    /// <inheritdoc/>
    public int StagedCount
        => _stagedCount.Value;

    /// <inheritdoc/>
    public int UnstagedCount
        => _unstagedCount.Value;

    /// <inheritdoc/>
    public bool IsFullyMerged
    {
        get => _isFullyMerged;
        private set => this.RaiseAndSetIfChanged(ref _isFullyMerged, value);
    }

    /// <summary>
    /// Returns false rather than throwing when no repository is active.
    /// </summary>
    public bool IsTracked(string filePath)
        => ActiveRepository != null && _gitClient.IsTracked(ActiveRepository, filePath);

    public Optional<GitCommit> GetLastCommit()
        => ActiveRepository is null
            ? Optional.None<GitCommit>()
            : _gitClient.GetLastCommit(ActiveRepository);

    /// <summary>
    /// Like the other mutating calls below, this does nothing without an active repository and
    /// leaves the cache to be corrected by the next poll.
    /// </summary>
    public void HardReset()
    {
        if (ActiveRepository is not null)
        {
            _gitClient.HardReset(ActiveRepository);
        }
    }

    public void DiscardAllChanges()
    {
        if (ActiveRepository is not null)
        {
            _gitClient.DiscardAllChanges(ActiveRepository);
        }
    }

    public void DiscardChanges(string filePath)
    {
        if (ActiveRepository is not null)
        {
            _gitClient.DiscardChanges(ActiveRepository, filePath);
        }
    }

    public void StageAll()
    {
        if (ActiveRepository is not null)
        {
            _gitClient.StageAll(ActiveRepository);
        }
    }

    public void Stage(string path)
    {
        if (ActiveRepository is not null)
        {
            _gitClient.Stage(ActiveRepository, path);
        }
    }

    public void Stage(ICollection<string> files)
    {
        if (ActiveRepository is not null)
        {
            _gitClient.Stage(ActiveRepository, files);
        }
    }

    public void UnstageAll()
    {
        if (ActiveRepository is not null)
        {
            _gitClient.UnstageAll(ActiveRepository);
        }
    }

    public void Unstage(string path)
    {
        if (ActiveRepository is not null)
        {
            _gitClient.Unstage(ActiveRepository, path);
        }
    }

    public void Unstage(ICollection<string> files)
    {
        if (ActiveRepository is not null)
        {
            _gitClient.Unstage(ActiveRepository, files);
        }
    }

    public void CommitMerge()
    {
        if (ActiveRepository is null)
        {
            return;
        }

        // The repository check comes first, so a missing profile throws only when there is
        // something to commit to.
        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        _gitClient.CommitMerge(ActiveRepository, profile);
    }

    public void Commit(string commitMessage, bool isAmending = false)
    {
        if (ActiveRepository is null)
        {
            return;
        }

        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        _gitClient.Commit(ActiveRepository, profile, commitMessage, isAmending);
    }

    /// <summary>
    /// Both subscriptions below synchronise on one gate, so a repository-change clear and a tick's
    /// edit never interleave.
    /// </summary>
    private IObservable<IChangeSet<FileStatusEntry, string>> RefreshStatus(IScheduler scheduler)
    {
        return ObservableChangeSet.Create<FileStatusEntry, string>(cache =>
        {
            var gate = new object();

            // WhenAnyValue emits the current value on subscription, so the cache is also cleared
            // once at start.
            var reposChangedSubscription = this.WhenAnyValue(x => x._teamService.ActiveRepository)
                .Synchronize(gate)
                .Do(_ =>
                {
                    IsFullyMerged = true;
                    cache.Clear();
                })
                .Subscribe();

            // Interval's first tick comes one second after subscription, not immediately.
            var refreshTimerSubscription = Observable
                .Interval(TimeSpan.FromSeconds(1), scheduler)
                .Synchronize(gate)
                .Subscribe(_ =>
                {
                    if (ActiveRepository is null || _cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        // Set on every tick before the status is read, so a finished merge flips
                        // this back to true.
                        IsFullyMerged = !_gitClient.IsMerging(ActiveRepository);

                        var statusEntries = _gitClient.RetrieveStatus(ActiveRepository);

                        cache.Edit(updater =>
                        {
                            // First remove all entries that no longer exist
                            var toRemove = updater.Items.Except(statusEntries).ToList();
                            updater.Remove(toRemove);

                            foreach (var entry in statusEntries)
                            {
                                // ValueOrDefault yields null for a path not yet cached, which lets
                                // new paths fall through to the switch.
                                var existing = updater.Lookup(entry.Path).ValueOrDefault();
                                
                                // A null existing entry compares unequal to any status, so new
                                // paths are never skipped. For example, a file cached as Modified
                                // and still Modified is skipped, while one now reported as
                                // Conflicted is updated.
                                if (existing?.Status == entry.Status)
                                {
                                    // This entry is unchanged, skip it
                                    continue;
                                }

                                switch (entry.Status)
                                {
                                    // Ignored and unaltered files are dropped, so the cache holds
                                    // only files that need attention.
                                    case GitFileStatus.Ignored:
                                    case GitFileStatus.Unaltered:
                                        
                                        updater.Remove(entry);
                                        break;

                                    default:
                                        updater.AddOrUpdate(entry);
                                        break;
                                }
                            }
                        });
                       
                    }
                    catch (VersionControlException ex)
                    {
                        // The cache keeps its previous contents after a failed refresh, and the
                        // next tick retries.
                        var message = $"Failed to refresh Git file status cache. {ex.Message}";
                        Logger.Warn(message);
                    }
                });

            // Disposing the cache's subscription stops both the repository watch and the timer.
            return new CompositeDisposable(reposChangedSubscription, refreshTimerSubscription);
        }, x => x.Path);
    }

    public void Dispose()
    {
        // Cancelling before disposal makes any tick already waiting on the gate return without
        // touching Git.
        _cancellationTokenSource.Cancel();
        _cleanUp.Dispose();
    }
}
