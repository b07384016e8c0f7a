/*
 * A dialog view model for one runbook job. It is seeded from a job snapshot, then keeps its
 * display properties in step with the job service's RunbookJob property. Resume, Suspend and Stop
 * call the service, and each is enabled only while the current JobStatus allows it. The output
 * view is created lazily, either by Refresh or when the status becomes a stopped one.
 * Subscriptions and child view models are gathered in _cleanUp, so disposing the dialog releases
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class AutomationJobViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// Holds the job-update subscription, the streams view model and, once created, the output view
    /// model.
    /// </summary>
    private readonly System.Reactive.Disposables.CompositeDisposable _cleanUp;
    private readonly IRunbookJobService _jobService;

    private IDisposable _allStreams;
    private string _exceptionDetails = string.Empty;
    private JobStatus? _jobStatus;
    private DateTimeOffset? _lastUpdateTime;
    private IDisposable _runbookOutput;
    private string _startedBy;
    /// <summary>
    /// Set only after a successful stop call and never cleared here, so Stop stays disabled for the
    /// rest of the dialog's life.
    /// </summary>
    private bool _stopRequested;

    public AutomationJobViewModel(
        AutomationRunbook runbook,
        AutomationRunbookJob runbookJob,
        IRunbookJobService jobService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        Ensure.Any.IsNotNull(viewModelFactory);

        _jobService = Ensure.Any.IsNotNull(jobService);

        // Fix up existing values
        JobId = runbookJob.JobId.ToString("D");
        RunbookName = runbookJob.RunbookName;
        // Substitutes "Azure" when the job carries no RunOn value.
        RunOn = runbookJob.RunOn.IfNullOrEmpty("Azure");
        StartedBy = runbookJob.StartedBy;
        JobStatus = runbookJob.Status;
        Parameters = runbookJob.Parameters;

        // Initialise sub-object properties
        var canResume = this
            .WhenAnyValue(x => x.JobStatus)
            .Select(x => x?.CanResume() is true);

        Resume = ReactiveCommand.CreateFromTask(OnResume, canResume);

        // Evaluated once at construction; Suspend is offered only for graphical runbook types.
        var isGraphical = runbook.RunbookType.IsGraphical();

        var canSuspend = this
            .WhenAnyValue(x => x.JobStatus)
            .Select(x => isGraphical && x?.CanSuspend() is true);

        Suspend = ReactiveCommand.CreateFromTask(OnSuspend, canSuspend);

        // For example, a status whose CanStop is true enables Stop; after OnStop succeeds, Item1
        // becomes true and Stop disables even if the status has not yet changed.
        var canStop = this
            .WhenAnyValue(x => x.IsStopRequested, x => x.JobStatus)
            .Select(
                x => x.Item1 is false && x.Item2?.CanStop() is true);

        Stop = ReactiveCommand.CreateFromTask(OnStop, canStop);

        // Built over the service's shared JobStreams collection and disposed through _cleanUp.
        AllStreams = viewModelFactory.RunbookJobStreamsViewModel(_jobService.JobStreams);

        Refresh = ReactiveCommand.CreateFromTask(OnRefresh);

        // Reacts to each replacement of the service's job, switching to the main thread before
        // bound properties change; null jobs are skipped.
        var jobUpdates = this.WhenAnyValue(x => x._jobService.RunbookJob)
            .ObserveOnMainThread()
            .WhereNotNull()
            .Subscribe(OnJobUpdated);

        // Once the job reaches a stopped status, the output view is shown; repeated stopped values
        // do nothing because ShowRunbookOutput creates it only once.
        this.WhenAnyValue(x => x.JobStatus)
            .Where(status => status?.IsStopped() is true)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
                       {
                           ShowRunbookOutput();
                       });

        _cleanUp = new System.Reactive.Disposables.CompositeDisposable(
            jobUpdates,
            AllStreams);
    }

    public IDisposable AllStreams
    {
        get => _allStreams;
        private init => this.RaiseAndSetIfChanged(ref _allStreams, value);
    }

    public DateTimeOffset? CreatedTime
    {
        get;
        set;
    }

    public string ExceptionDetails
    {
        get => _exceptionDetails;
        set => this.RaiseAndSetIfChanged(ref _exceptionDetails, value);
    }

    public string JobId
    {
        get;
    }

    public JobStatus? JobStatus
    {
        get => _jobStatus;
        set => this.RaiseAndSetIfChanged(ref _jobStatus, value);
    }

    public DateTimeOffset? LastUpdateTime
    {
        get => _lastUpdateTime;
        set => this.RaiseAndSetIfChanged(ref _lastUpdateTime, value);
    }

    public IDictionary<string, string> Parameters
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> Refresh
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> Resume
    {
        get;
    }

    public string RunbookName
    {
        get;
    }

    public IDisposable RunbookOutput
    {
        get => _runbookOutput;
        set => this.RaiseAndSetIfChanged(ref _runbookOutput, value);
    }

    public string RunOn
    {
        get;
        set;
    }

    public string StartedBy
    {
        get => _startedBy;
        set => this.RaiseAndSetIfChanged(ref _startedBy, value);
    }

    public ReactiveCommand<Unit, Unit> Stop
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> Suspend
    {
        get;
    }

    private bool IsStopRequested
    {
        get => _stopRequested;
        set => this.RaiseAndSetIfChanged(ref _stopRequested, value);
    }

    protected override void Dispose(bool disposing)
    {
        // Releases subscriptions and child view models before the base class disposes.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Copies a fresh snapshot; LastStatusModifiedTime is shown in local time and an empty
    /// exception becomes "None".
    /// </summary>
    private void OnJobUpdated(AutomationRunbookJob job)
    {
        StartedBy = job.StartedBy;
        JobStatus = job.Status;
        CreatedTime = job.CreationTime;
        LastUpdateTime = job.LastStatusModifiedTime?.ToLocalTime();
        ExceptionDetails = job.Exception.IfNullOrEmpty("None");
    }

    private async Task OnRefresh()
    {
        try
        {
            // The busy cursor stays up until the awaited refresh finishes or throws, because it is
            // disposed at the end of the try scope.
            using var _ = ShowBusyCursor();
            // Shows output even for a job still running, so the user can see partial output.
            ShowRunbookOutput();
            await _jobService.Refresh();
        }
        catch (AzureIntegrationException ex)
        {
            var errorMsg = $"Failed to refresh job information. {ex.Message}";
            // Only AzureIntegrationException is turned into a message; other exceptions leave the
            // command unhandled here.
            ShowError(errorMsg);
        }
    }

    private async Task OnResume()
    {
        try
        {
            await _jobService.ResumeJob();
            // Set only after the call succeeds; the next job update from the service overwrites it
            // with the real status.
            JobStatus = Models.Automation.JobStatus.Resuming;
        }
        catch (AzureIntegrationException ex)
        {
            var errorMsg = $"Failed to resume job. {ex.Message}";
            ShowError(errorMsg);
        }
    }

    private async Task OnStop()
    {
        try
        {
            await _jobService.StopJob();
            // Marks the stop as requested rather than changing the status, which disables Stop
            // until the service reports the new state.
            IsStopRequested = true;
        }
        catch (AzureIntegrationException ex)
        {
            var errorMsg = $"Failed to stop job. {ex.Message}";
            ShowError(errorMsg);
        }
    }

    private async Task OnSuspend()
    {
        try
        {
            await _jobService.SuspendJob();
            // An immediate local status that later job updates replace.
            JobStatus = Models.Automation.JobStatus.Suspended;
        }
        catch (AzureIntegrationException ex)
        {
            var errorMsg = $"Failed to suspend job. {ex.Message}";
            ShowError(errorMsg);
        }
    }

    private void ShowRunbookOutput()
    {
        if (RunbookOutput is null)
        {
            // Tied to _cleanUp so it is disposed with the dialog; the null check keeps this to a
            // single instance.
            var outputVm = new RunbookJobOutputViewModel(_jobService.OutputStreams).DisposeWith(_cleanUp);
            RunbookOutput = outputVm;
        }
    }
}
