/*
 * Tracks one automation runbook job. A background poll, started in the constructor and repeated
 * with a five-second delay on the thread pool, reloads the job through the job client. Once the
 * status reports stopped, the poll cancels itself and loads the job streams. Only streams with new
 * ids have their text fetched, at most ten at a time, before they go into a keyed cache that feeds
 * the filtered output, error and warning views. Refresh does the same reload on demand, and
 * Dispose releases the caches and cancels the poll.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Services;

public sealed class RunbookJobService : ReactiveObject, IRunbookJobService
{
    /// <summary>
    /// Keyed by JobStreamId, so adding a stream whose id is already present replaces it rather than
    /// duplicating it.
    /// </summary>
    private readonly SourceCache<AutomationJobStream, string> _jobStreams;
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly IAutomationJobClient _automationJobClient;
    private readonly System.Reactive.Disposables.CompositeDisposable _cleanUp;
    private AutomationRunbookJob _runbookJob;

    public RunbookJobService(AutomationRunbookJob runbookJob, IAutomationJobClient jobClient)
    {
        _automationJobClient = EnsureThat.EnsureArg.IsNotNull(jobClient, nameof(jobClient));
        RunbookJob = EnsureThat.EnsureArg.IsNotNull(runbookJob, nameof(runbookJob));
        JobId = RunbookJob.JobId;
        _jobStreams = new SourceCache<AutomationJobStream, string>(x => x.JobStreamId);
        JobStreams = _jobStreams.AsObservableCache();
        // Each derived cache holds only streams of one type and follows later changes to
        // _jobStreams.
        OutputStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Output).AsObservableCache();
        ErrorStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Error).AsObservableCache();
        WarningStreams = _jobStreams.Connect(x => x.StreamType == JobStreamType.Warning).AsObservableCache();

        // Polling starts here, after RunbookJob and the caches are set, because the poll writes
        // RunbookJob and may fill the caches.
        _cancellationTokenSource = MonitorJobStatus();

        _cleanUp = new System.Reactive.Disposables.CompositeDisposable
        {
            _jobStreams,
            JobStreams,
            OutputStreams,
            ErrorStreams,
            WarningStreams,
        };
    }

    public IObservableCache<AutomationJobStream, string> WarningStreams { get; }

    /// <summary>
    /// Caches are released first, then the poll is cancelled unless the stopped-status path already
    /// cancelled it.
    /// </summary>
    public void Dispose()
    {
        _cleanUp.Dispose();

        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Cancel();
        }
    }

    public IObservableCache<AutomationJobStream, string> ErrorStreams { get; }

    public Guid JobId { get; }

    public IObservableCache<AutomationJobStream, string> JobStreams { get; }

    public IObservableCache<AutomationJobStream, string> OutputStreams { get; }

    /// <summary>
    /// Azure integration failures are logged as warnings and swallowed, so callers get
    /// Unit.Default; any other exception propagates.
    /// </summary>
    public async Task<Unit> Refresh()
    {
        try
        {
            RunbookJob = await _automationJobClient.GetRunbookJob();
            await RefreshJobStreams();
        }
        catch (AzureIntegrationException e)
        {
            this.Log().Warn($"Failed to refresh runbook job. {e.Message}");
        }

        return Unit.Default;
    }

    public async Task ResumeJob()
    {
        this.Log().Info($"Resuming test job for runbook {RunbookName}.");
        await _automationJobClient.ResumeJob();
    }

    public AutomationRunbookJob? RunbookJob
    {
        get => _runbookJob;
        private set => this.RaiseAndSetIfChanged(ref _runbookJob, value);
    }

    public string RunbookName => RunbookJob?.RunbookName ?? string.Empty;

    public async Task StopJob()
    {
        this.Log().Info($"Stopping test job for runbook {RunbookName}.");
        await _automationJobClient.StopJob();
    }

    public async Task SuspendJob()
    {
        this.Log().Info($"Suspending test job for runbook {RunbookName}.");
        await _automationJobClient.SuspendJob();
    }

    /// <summary>
    /// Returning an empty string on failure keeps one bad stream from failing the whole batch; that
    /// stream is still cached, with empty text.
    /// </summary>
    private async Task<string> GetJobStreamText(string jobStreamId)
    {
        try
        {
            return (await _automationJobClient.GetJobStreamAsync(jobStreamId)).StreamText;
        }
        catch (AzureIntegrationException e)
        {
            this.Log().Error($"Failed to get job stream with id {jobStreamId}. {e.Message}");
            return string.Empty;
        }
    }

    private CancellationTokenSource MonitorJobStatus()
    {
        var cancellationTokenSource = new CancellationTokenSource();

        // Cancelling the token ends the repeat loop, which is how both Dispose and a stopped job
        // stop polling.
        Observable.FromAsync(RefreshJobStatus).RepeatAfterDelay(TimeSpan.FromSeconds(5), ThreadPoolScheduler.Instance)
            .Subscribe(cancellationTokenSource.Token);

        return cancellationTokenSource;
    }

    private async Task<Unit> RefreshJobStatus()
    {
        try
        {
            RunbookJob = await _automationJobClient.GetRunbookJob();
            // When the job stops, polling is cancelled before the final stream load, so no further
            // status requests follow.
            if (RunbookJob.Status.IsStopped())
            {
                await _cancellationTokenSource.CancelAsync();
                await RefreshJobStreams();
            }
        }
        catch (AzureIntegrationException e)
        {
            this.Log().Warn($"Failed to refresh runbook job. {e.Message}");
        }


        return Unit.Default;
    }

    private async Task RefreshJobStreams()
    {
        this.Log().Info($"Refreshing job streams for runbook {RunbookName}.");
        var streams = await _automationJobClient.GetJobStreamsAsync();

        // Keeps only streams whose id is not cached yet. For example, if the client returns A, B
        // and C and the cache holds A, text is fetched for B and C only.
        var newStreams = streams.Except(_jobStreams.Items, AutomationJobStream.JobStreamIdComparer).ToList();

        // Caps concurrent text fetches at ten. The loop waits for a free slot before starting each
        // task, so with 25 new streams the eleventh waits until one fetch finishes.
        var throttler = new SemaphoreSlim(10);
        var allTasks = new List<Task>();

        foreach (var jobStream in newStreams)
        {
            await throttler.WaitAsync();
            var task = Task.Run<string?>(
                async () =>
                {
                    try
                    {
                        // The text is written onto the stream object itself, which is the same
                        // instance later added to the cache.
                        return jobStream.StreamText = await GetJobStreamText(jobStream.JobStreamId);
                    }
                    finally
                    {
                        // Releasing in finally frees the slot even if the fetch throws.
                        throttler.Release();
                    }
                });

            allTasks.Add(task);
        }

        await Task.WhenAll(allTasks);
        // Streams are added only after every fetch has finished, so subscribers never see a stream
        // whose text is still loading.
        _jobStreams.AddOrUpdate(newStreams);
    }
}
