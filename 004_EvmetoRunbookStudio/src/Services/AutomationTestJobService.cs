/*
 * Runs the test job for one runbook draft: it starts, resumes, suspends or stops the job through
 * the test-job client, and polls the job's status every three seconds while it runs. Each start,
 * and each view of the last test, cancels the previous polling session, installs a fresh
 * cancellation token source and clears the stream cache. That way only one loop feeds TestJob,
 * Status and Streams at a time. Polling ends by cancelling the current token, which happens when
 * the job reaches Failed, Completed or Stopped, when StopTestJobAsync runs, or on Dispose. Job
 * output is kept in a cache keyed by stream id and exposed read-only as Streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Services;

public sealed class AutomationTestJobService : ReactiveObject, IAutomationTestJobService, IDisposable
{
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    /// <summary>
    /// Holds job output streams keyed by JobStreamId, so adding a stream whose id already exists
    /// replaces it instead of duplicating it.
    /// </summary>
    private readonly SourceCache<AutomationJobStream, string> _streams;
    private readonly IAutomationTestJobClient _client;
    /// <summary>
    /// Built on the first read of RunOnSources, so the database is queried at most once per service
    /// instance.
    /// </summary>
    private readonly Lazy<IList<string>> _runOnSources;

    private readonly CompositeDisposable _cleanUp;
    /// <summary>
    /// Owns the current token source; assigning a new one disposes the previous source.
    /// </summary>
    private readonly SerialDisposable _cancellationDisposable;
    private static readonly TimeSpan RefreshDelay = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Replaced at each start or view of the last test; cancelling it ends that session's polling
    /// loop, and its token is also passed to client calls.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private CancellationToken _cancellationToken;
    /// <summary>
    /// Counts consecutive polls that saw an unchanged status; RefreshJobStatus shows how it wraps.
    /// </summary>
    private int _refreshCount;
    private const int MaxRefreshCount = 80;

    public AutomationTestJobService(AutomationRunbookDraft runbookDraft, IDbContextFactory<AutomationDbContext> dbContextFactory, IAutomationTestJobClient client)
    {
        _cancellationDisposable = new SerialDisposable();

        _dbContextFactory = Ensure.That(dbContextFactory).IsNotNull();
        RunbookDraft = Ensure.That(runbookDraft).IsNotNull();
        _client = Ensure.That(client).IsNotNull();
        _streams = new SourceCache<AutomationJobStream, string>(x => x.JobStreamId);
        Streams = _streams.AsObservableCache();
        _cancellationTokenSource = new CancellationTokenSource();
        // The initial source is registered too, so it is disposed when replaced or on Dispose.
        _cancellationDisposable.Disposable = _cancellationTokenSource;
        _cancellationToken = _cancellationTokenSource.Token;

        _runOnSources = new Lazy<IList<string>>(ListHosts);

        _cancellationToken = _cancellationTokenSource.Token;

        // Disposing this releases the stream cache and, through the serial disposable, the current
        // token source.
        _cleanUp = new CompositeDisposable
        {
            _streams,
            _cancellationDisposable,
        };
    }

    #region IAutomationTestJobService Members

    /// <inheritdoc />
    public bool IsRefreshEnabled
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <inheritdoc />
    public AutomationRunbookDraft RunbookDraft { get; }

    /// <inheritdoc />
    public IList<string> RunOnSources => _runOnSources.Value;

    /// <inheritdoc />
    public JobStatus? Status
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <inheritdoc />
    public IObservableCache<AutomationJobStream, string> Streams { get; }

    /// <inheritdoc />
    public AutomationTestJob TestJob
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Cancels before disposing so the polling loop is signalled while its token source is still
    /// alive.
    /// </summary>
    public void Dispose()
    {
        // Stop refreshing the job
        _cancellationTokenSource.Cancel();

        // Cleanup
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Fetches the last test job without touching TestJob, Status or polling; any client exception
    /// becomes a failed result carrying its message.
    /// </summary>
    public async Task<Result<AutomationTestJob>> GetLastTestJob()
    {
        try
        {
            var job = await _client.TestTestJobAsync()
                .ConfigureAwait(false);
            return Result.Ok(job);
        }
        catch (Exception e)
        {
            return Result.Fail($"Failed to get last test job. {e.Message}");
        }
    }

    /// <summary>
    /// Rebuilds the cache from scratch: it clears it, lists the current stream ids and fetches each
    /// one. The lookup skips an id repeated in the list, so each id is fetched once per refresh. If
    /// listing fails, the cache stays empty.
    /// </summary>
    public async Task RefreshJobStreams()
    {
        _streams.Clear();
        var streamIds = await ListTestJobStreamIds();
        foreach (var streamId in streamIds)
        {
            if (!_streams.Lookup(streamId).HasValue)
            {
                var stream = await GetTestJobStreamAsync(streamId);
                _streams.AddOrUpdate(stream);
            }
        }
    }

    /// <inheritdoc />
    public async Task<Result> ResumeTestJob()
    {
        if (_cancellationTokenSource.IsCancellationRequested)
        {
            Result.Ok();
        }

        // Client exceptions come back as a failed result instead of being thrown.
        try
        {
            await _client.ResumeTestJobAsync(_cancellationToken)
                .ConfigureAwait(false);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to resume runbook test job. {ex.Message}");
        }
    }

    public async Task StartTestJobAsync(IDictionary<string, string> parameterValues, string runOn)
    {
        // Both arguments are checked before any state changes, so a null leaves the current
        // session running.
        ArgumentNullException.ThrowIfNull(parameterValues);
        ArgumentNullException.ThrowIfNull(runOn);

        // start monitoring job
        this.Log().Info($"Starting test job for runbook {RunbookDraft}.");

        // Ends the previous polling loop before its token source is replaced; otherwise two loops
        // would update TestJob and Status at once.
        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            await _cancellationTokenSource.CancelAsync();
        }

        _cancellationTokenSource = new CancellationTokenSource();
        _cancellationDisposable.Disposable = _cancellationTokenSource;

        _cancellationToken = _cancellationTokenSource.Token;
        // Set before the start request, so the first poll compares the job's reported status
        // against New.
        Status = JobStatus.New;

        // If this throws, the exception reaches the caller with the old session already cancelled
        // and no new polling started.
        var job = await _client.StartJobAsync(parameterValues, runOn, _cancellationToken)
            .ConfigureAwait(false);

        TestJob = job;

        // Clears the previous job's output and resets the unchanged-status counter for the new
        // session.
        _streams.Clear();
        _refreshCount = 0;

        // FromAsync runs one status refresh per subscription, and Delay holds its completion for
        // three seconds before Repeat resubscribes. The token-aware Subscribe disposes the chain
        // once the session token is cancelled, which ends the loop. The loop is not awaited, so
        // this method returns as soon as the job has started.
        Observable
            .Repeat(Observable
                .FromAsync(RefreshJobStatus)
                .Delay(RefreshDelay, ThreadPoolScheduler.Instance))
            .Subscribe(_cancellationToken);
    }

    public async Task<Result> StopTestJobAsync()
    {
        if (_cancellationTokenSource.IsCancellationRequested)
        {
            Result.Ok();
        }

        try
        {
            // The client stop call comes first; if it throws, polling keeps running and the
            // failure is returned as a result.
            await _client.StopTestJobAsync(_cancellationToken)
                .ConfigureAwait(false);
            // Polling is then cancelled and Status is set to Stopping directly, since no later
            // refresh of this session will report it.
            await _cancellationTokenSource.CancelAsync();

            Status = JobStatus.Stopping;
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to stop test job. {ex.Message}");
        }
    }

    public async Task<Result> SuspendTestJob()
    {
        if (_cancellationTokenSource.IsCancellationRequested)
        {
            Result.Ok();
        }

        try
        {
            // Suspension does not cancel polling, so a later refresh can overwrite Suspended with
            // whatever status the job reports.
            await _client.SuspendTestJobAsync(_cancellationToken)
                .ConfigureAwait(false);

            Status = JobStatus.Suspended;
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to suspend test job. {ex.Message}");
        }
    }

    /// <summary>
    /// Loads the last test job, resets the session the same way StartTestJobAsync does, and starts
    /// polling only when such a job exists.
    /// </summary>
    public async Task<Result<AutomationTestJob>> ViewLastTestAsync(CancellationToken cancellationToken = default)
    {
        this.Log().Info($"Retrieving last test job for runbook {RunbookDraft}.");
        // Fetched before the session reset, so an exception here propagates and leaves the current
        // session untouched.
        var job = await _client.TestTestJobAsync()
            .ConfigureAwait(false);
        TestJob = job;

        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            await _cancellationTokenSource.CancelAsync();
        }

        _cancellationTokenSource = new CancellationTokenSource();
        _cancellationDisposable.Disposable = _cancellationTokenSource;

        _cancellationToken = _cancellationTokenSource.Token;

        _streams.Clear();
        _refreshCount = 0;

        // With no previous job, the cache gets one placeholder output stream with a random id, and
        // no polling is started.
        if (TestJob == null)
        {
            var stream = new AutomationJobStream(Guid.NewGuid().ToString("P"))
            {
                StreamText = "There is no previous test. Click 'Start' to begin the test run.",
                StreamType = JobStreamType.Output,
                CreateTime = DateTimeOffset.Now,
            };
            _streams.AddOrUpdate(stream);

            return TestJob;
        }

        Observable
            .Repeat(Observable
                .FromAsync(RefreshJobStatus)
                .Delay(RefreshDelay, ThreadPoolScheduler.Instance))
            .Subscribe(_cancellationToken);

        return TestJob;
    }

    /// <summary>
    /// Gets a test job stream.
    /// </summary>
    /// <param name="jobStreamId">The job stream identifier.</param>
    /// <returns>An instance of <see cref="AutomationJobStream" />.</returns>
    private async Task<AutomationJobStream> GetTestJobStreamAsync(string jobStreamId)
    {
        // Passes the current session token, so a fetch made after that session is cancelled
        // receives a cancelled token.
        return await _client.GetJobStreamAsync(jobStreamId, _cancellationToken);
    }

    /// <summary>
    /// Returns Azure first, followed by hybrid worker names read untracked from the database; for
    /// workers w1 and w2 the list is Azure, w1, w2.
    /// </summary>
    private IList<string> ListHosts()
    {
        using var dbContext = _dbContextFactory.CreateDbContext();
        var hybridWorkers = dbContext.HybridWorkers.AsNoTracking().ToList();
        var hosts = new List<string> { "Azure" };
        hosts.AddRange(hybridWorkers.Select(hw => hw.Name));

        return hosts;
    }

    /// <summary>
    /// Any exception yields an empty list, so RefreshJobStreams ends with an empty cache instead of
    /// failing.
    /// </summary>
    private async Task<IList<string>> ListTestJobStreamIds()
    {
        try
        {
            var jobStreams = await _client.GetJobStreamsAsync()
                .ConfigureAwait(false);

            var jobStreamIds = new List<string>();
            jobStreamIds.AddRange(jobStreams.Select(js => js.JobStreamId));

            return jobStreamIds;
        }
        catch (Exception)
        {
            // do not create a banner. This error impact simply the test console display.
            return new List<string>();
        }
    }

    /// <summary>
    /// Streams are fetched before cancelling, because each fetch passes the current session token.
    /// </summary>
    private async Task OnTestJobCompleted()
    {
        await RefreshJobStreams();

        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            await _cancellationTokenSource.CancelAsync();
        }
    }

    /// <summary>
    /// Stops polling, then replaces every cached stream with one error stream. That stream holds
    /// the job's exception text, or an empty string when there is none.
    /// </summary>
    private void OnTestJobFailed()
    {
        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Cancel();
        }

        var errorStream = new AutomationJobStream(Guid.NewGuid().ToString("P"))
        {
            Summary = "Test job failed",
            StreamType = JobStreamType.Error,
            StreamText = TestJob?.Exception ?? string.Empty,
            CreateTime = DateTimeOffset.UtcNow,
        };
        // Clear and add happen in one edit, so subscribers get a single change set and never see
        // an empty cache in between.
        _streams.Edit(updater =>
        {
            updater.Clear();
            updater.AddOrUpdate(errorStream);
        });
    }
    #endregion

    /// <summary>
    /// Refreshes the status of running job.
    /// </summary>
    private async Task<Unit> RefreshJobStatus()
    {
        // Each poll reads the job, updates the counter, publishes Status and reacts to terminal
        // states.
        try
        {
            var job = await _client.TestTestJobAsync()
                .ConfigureAwait(false);

            TestJob = job;

            // Compares the new job status with the previous poll's Status before that value is
            // overwritten.
            if (TestJob?.Status == Status)
            {
                // Counts up while the status stays the same and drops back to 0 after reaching
                // MaxRefreshCount: 79 becomes 80, and 80 becomes 0.
                _refreshCount = _refreshCount < MaxRefreshCount ? ++_refreshCount : 0;
            }
            else
            {
                _refreshCount = 0;
            }


            // A null job gives a null Status, which matches no case below, so polling continues.
            Status = TestJob?.Status;

            switch (Status)
            {
                case JobStatus.Failed:
                    OnTestJobFailed();
                    break;

                // If the job has completed or been stopped,
                // stop refreshing the status.
                case JobStatus.Completed:
                case JobStatus.Stopped:
                    await OnTestJobCompleted();
                    break;
            }
        }
        catch (AzureIntegrationException e)
        {
            // Only this exception type is caught here; the poll then returns normally, and the
            // loop tries again after the delay.
            this.Log().Warn($"Failed to refresh test job status. {e.Message}");
        }

        return Unit.Default;
    }
}
