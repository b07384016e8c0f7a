/*
 * Runs a test job for a runbook draft through an automation test job service and shows its status
 * and output streams in a dialog. The constructor mirrors the service's status into Status on the
 * main thread, starting from New. Every command's enabled state is derived from Status: start and
 * view-last-test are allowed only while the job is new or stopped, and stop, suspend, resume and
 * refresh follow the status helpers. An output view over the service's streams is created lazily
 * once a stopped status arrives or streams are refreshed. The service, the subscriptions and each
 * output view are owned by _cleanUp and released on Dispose.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;


namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class AutomationTestJobViewModel : DialogWindowBase
{
    private readonly IAutomationTestJobService _testJobService;
    private readonly IDialogService _dialogService;

    private IDisposable _allStreams;

    /// <summary>
    /// Parameters sent with the next start. ViewLastTest replaces the whole dictionary, while a
    /// start with declared parameters refills it in place.
    /// </summary>
    private Dictionary<string, string> _parameters = [];

    private IDisposable _runbookOutput;
    private readonly CompositeDisposable _cleanUp;
    private string _runOn;
    private JobStatus _status;

    public AutomationTestJobViewModel(
        AutomationRunbookDraft runbookDraft,
        IAutomationTestJobService testJobService,
        IDialogService dialogService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        _testJobService = EnsureArg.IsNotNull(testJobService, nameof(testJobService));
        _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
        _ = EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // The service itself is the first member of the composite, so disposing this view model
        // also disposes the service.
        _cleanUp = new CompositeDisposable(_testJobService);
        RunbookDraft = Ensure.Any.IsNotNull(runbookDraft, nameof(runbookDraft));

        Hosts = _testJobService.RunOnSources.ToList();
        // The first run-on source is the default; with no sources RunOn becomes an empty string.
        RunOn = Hosts.FirstOrDefault() ?? string.Empty;

        AllStreams = viewModelFactory.RunbookJobStreamsViewModel(_testJobService.Streams);

        this.WhenAnyValue(x => x._testJobService.Status)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .StartWith(JobStatus.New)
            .BindTo(this, x => x.Status)
            .DisposeWith(_cleanUp);

        // This fires on every change to a stopped status, but ShowRunbookOutput builds a view only
        // when none exists.
        this.WhenAnyValue(x => x.Status)
            .Where(status => status.IsStopped())
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => ShowRunbookOutput())
            .DisposeWith(_cleanUp);

        _ = viewModelFactory.RunbookJobStreamsViewModel(_testJobService.Streams);

        var isStopped = this
            .WhenAnyValue(x => x.Status)
            .Select(x => x == JobStatus.New || x.IsStopped());
        ViewLastTest = ReactiveCommand.CreateFromTask(OnViewLastTest, isStopped);
        StartJob = ReactiveCommand.CreateFromTask(OnStartTestJob, isStopped);

        var shouldEnableStop = this.WhenAnyValue(x => x.Status).Select(x => x.CanStop());
        StopJob = ReactiveCommand.CreateFromTask(OnStopTestJob, shouldEnableStop);

        // Suspend also requires a graphical runbook type, whatever the status allows.
        var shouldEnableSuspend = this.WhenAnyValue(x => x.Status)
            .Select(x => RunbookDraft.Runbook.RunbookType.IsGraphical() && x.CanSuspend());
        SuspendJob = ReactiveCommand.CreateFromTask(OnSuspendTestJob, shouldEnableSuspend);

        var shouldEnableResume = this.WhenAnyValue(x => x.Status).Select(x => x.CanResume());
        ResumeJob = ReactiveCommand.CreateFromTask(OnResumeTestJob, shouldEnableResume);

        var shouldEnableRefreshStreams = this.WhenAnyValue(x => x.Status).Select(x => !x.IsStopped());
        RefreshStreams = ReactiveCommand.CreateFromTask(OnRefreshJobStreams, shouldEnableRefreshStreams);
    }

    public IDisposable AllStreams
    {
        get => _allStreams;
        private set => this.RaiseAndSetIfChanged(ref _allStreams, value);
    }

    public List<string> Hosts { get; }

    public Dictionary<string, string> Parameters
    {
        get => _parameters;
        private set => this.RaiseAndSetIfChanged(ref _parameters, value);
    }

    public ReactiveCommand<Unit, Unit> RefreshStreams { get; }
    public ReactiveCommand<Unit, Unit> ResumeJob { get; }

    public AutomationRunbookDraft RunbookDraft { get; }

    public string RunbookName => RunbookDraft.Runbook.Name;

    /// <summary>
    /// Null until output is first shown, and reset to null before each start so the next run gets a
    /// new view.
    /// </summary>
    public IDisposable? RunbookOutput
    {
        get => _runbookOutput;
        set => this.RaiseAndSetIfChanged(ref _runbookOutput, value);
    }

    public string RunOn
    {
        get => _runOn;
        set => this.RaiseAndSetIfChanged(ref _runOn, value);
    }

    public ReactiveCommand<Unit, Unit> StartJob { get; }
    public JobStatus Status
    {
        get => _status;
        set => this.RaiseAndSetIfChanged(ref _status, value);
    }

    public ReactiveCommand<Unit, Unit> StopJob { get; }
    public ReactiveCommand<Unit, Unit> SuspendJob { get; }
    public ReactiveCommand<Unit, Unit> ViewLastTest { get; }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private async Task OnRefreshJobStreams()
    {
        try
        {
            using (ShowBusyCursor())
            {
                // The output view is created before the refresh, so refreshed streams have a view
                // to appear in.
                ShowRunbookOutput();
                await _testJobService.RefreshJobStreams();
            }
        }
        catch (AzureIntegrationException e)
        {
            ShowError("There was a problem refreshing the test job stream. " + e.Message);
        }
    }

    /// <summary>
    /// Resume, stop and suspend failures come back as results and are passed to ShowErrorsIfAny
    /// rather than thrown.
    /// </summary>
    private async Task OnResumeTestJob() => ShowErrorsIfAny(await _testJobService.ResumeTestJob());

    private async Task OnStartTestJob()
    {
        try
        {
            var getResult = await _testJobService.GetLastTestJob();
            var lastJob = ShowErrorsIfAny(getResult);
            // A previous job that is still running blocks the start. If no last job is found, the
            // start goes ahead.
            if (lastJob is not null && !lastJob.Status.IsStopped())
            {
                _dialogService.ShowInfo("The runbook already has a test job running. Please try again later.");
                return;
            }

            // The prompt appears only when the draft declares parameters. Otherwise the current
            // Parameters, for example those loaded by ViewLastTest, are sent unchanged.
            if (RunbookDraft.Parameters.Count > 0)
            {
                // A cancelled dialog aborts the start, leaving Parameters and RunbookOutput
                // untouched.
                if (!TryGetRunbookParameterValues(lastJob, out var result))
                {
                    return;
                }

                // The dictionary is filled in place, so no property-change notification for
                // Parameters is raised.
                Parameters.Clear();
                Parameters.AddRange(result);
            }

            // Clearing the output lets the stopped status of the new run create a fresh output
            // view through ShowRunbookOutput.
            RunbookOutput = null;
            await _testJobService.StartTestJobAsync(Parameters, RunOn);
        }
        catch (AzureIntegrationException e)
        {
            _dialogService.ShowError($"There was a problem starting the runbook. {e.Message}");
        }
    }

    private async Task OnStopTestJob() => ShowErrorsIfAny(await _testJobService.StopTestJobAsync());

    private async Task OnSuspendTestJob() => ShowErrorsIfAny(await _testJobService.SuspendTestJob());

    private async Task OnViewLastTest()
    {
        try
        {
            using (ShowBusyCursor())
            {
                var fetchResult = await _testJobService.ViewLastTestAsync();
                if (fetchResult.IsFailed)
                {
                    ShowError(fetchResult.Errors);
                    return;
                }

                // A successful fetch with no job or no parameters leaves Parameters as an empty
                // dictionary.
                Parameters = fetchResult.Value?.Parameters ?? [];
            }
        }
        catch (AzureIntegrationException e)
        {
            ShowError($"There was a problem retrieving the last test job. {e.Message}");
        }
    }

    /// <summary>
    /// The ??= keeps one view per run. Each view created is added to _cleanUp and stays there until
    /// the view model is disposed.
    /// </summary>
    private void ShowRunbookOutput() => RunbookOutput ??= new RunbookJobOutputViewModel(_testJobService.Streams).DisposeWith(_cleanUp);

    /// <summary>
    /// Returns true with the dialog's values only when the user confirms. An empty or null
    /// parameter list and a cancelled dialog both give false with an empty result.
    /// </summary>
    private bool TryGetRunbookParameterValues(AutomationTestJob? lastTestJob, out Dictionary<string, string> result)
    {
        if ((RunbookDraft.Parameters ?? []).Count == 0)
        {
            result = [];
            return false;
        }

        var lastRunParameters = lastTestJob?.Parameters ?? [];
        // The dialog is prefilled with the last run's parameters, or an empty set when there was
        // no last job, and is disposed once this method returns.
        using var vm = new TestJobParametersViewModel(RunbookDraft, MessageService, lastRunParameters);

        // A null dialog result counts as a cancel through GetValueOrDefault.
        if (_dialogService.ShowDialog(vm).GetValueOrDefault())
        {
            result = vm.ParameterValues;
            return true;
        }

        result = [];
        return false;
    }
}
