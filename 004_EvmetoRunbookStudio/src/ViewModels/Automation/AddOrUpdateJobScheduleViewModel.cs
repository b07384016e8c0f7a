/*
 * Backs a dialog that links a runbook to one of its account's schedules as a job schedule, with a
 * host to run on; the base class handles the runbook parameter values. The constructor binds a
 * live list of the account's available schedules, filtered against the runbook's existing job
 * schedules. When an existing job schedule is given, it also loads that job schedule's fields. The
 * list subscription is held in a CompositeDisposable that Dispose releases. Saving builds a job
 * schedule from the runbook and the chosen schedule and stores the service's answer in Result.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;

using FluentValidation.Results;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;

using ReactiveUI;
using System.Reactive.Linq;

using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class AddOrUpdateJobScheduleViewModel : RunbookJobViewModelBase
{
    private static readonly CreateJobScheduleValidator Validator = new();
    private readonly ReadOnlyObservableCollection<AutomationSchedule> _schedules;
    private readonly IAutomationJobScheduleService _jobScheduleService;
    private readonly CompositeDisposable _cleanup;
    private readonly List<string> _hosts;
    private string? _runOn;
    private AutomationSchedule? _selectedSchedule;

    public AddOrUpdateJobScheduleViewModel(AutomationRunbook runbook,
                                           IAutomationJobScheduleService jobScheduleService,
                                           IAutomationScheduleService scheduleService,
                                           IMessageService messageService,
                                           AutomationJobSchedule? jobSchedule = null)
        : base(runbook.Parameters, messageService, jobSchedule?.Parameters)
    {
        Runbook = EnsureArg.IsNotNull(runbook);
        _jobScheduleService = EnsureArg.IsNotNull(jobScheduleService);
        EnsureArg.IsNotNull(scheduleService);
        _cleanup = new CompositeDisposable();
        _hosts = [];

        // The schedule list follows the runbook's job schedules, so a schedule taken by another
        // job schedule of this runbook drops out.
        var scheduleFilter = _jobScheduleService.Connect(runbook)
            .QueryWhenChanged(query => BuildScheduleFilter(query.Items.ToList()))
            .StartWith(BuildScheduleFilter([]));

        // Filter re-applies each predicate that scheduleFilter emits. The StartWith empty list
        // lets every schedule through until the first set of job schedules arrives. Results are
        // moved to the UI thread before they are bound into _schedules.
        scheduleService.Connect(s => s.AccountId == runbook.AccountId && s.IsAvailable())
            .Filter(scheduleFilter)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _schedules)
            .Subscribe()
            .DisposeWith(_cleanup);

        if (jobSchedule is not null)
        {
            Id = jobSchedule.Id;
            JobScheduleId = jobSchedule.JobScheduleId;
            RunOn = jobSchedule.RunOn;
            SelectedSchedule = jobSchedule.Schedule;
        }
    }

    protected AutomationRunbook Runbook { get; }

    [NoChangeTracking]
    public IEnumerable<string> Hosts => _jobScheduleService.ListHosts(Runbook.Account);

    public int Id { get; }

    public Guid? JobScheduleId { get; set; }

    public string? RunOn
    {
        get => _runOn;
        set => this.RaiseAndSetIfChanged(ref _runOn, value);
    }

    [NoChangeTracking]
    public ReadOnlyObservableCollection<AutomationSchedule> Schedules => _schedules;

    public AutomationSchedule? SelectedSchedule
    {
        get => _selectedSchedule;
        set => this.RaiseAndSetIfChanged(ref _selectedSchedule, value);
    }

    /// <summary>
    /// Ends the schedule list subscription before the base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanup.Dispose();

        base.Dispose(disposing);
    }

    protected override async Task DoSave()
    {
        // Throws when no schedule is chosen, instead of building a job schedule without one.
        Ensure.Any.IsNotNull(SelectedSchedule);

        // A new job schedule gets a fresh Guid that is written back to the property, so a second
        // save reuses it; an edited one keeps its loaded id.
        JobScheduleId ??= Guid.NewGuid();

        var jobSchedule = Runbook.NewJobSchedule(SelectedSchedule, JobScheduleId.Value);
        jobSchedule.Id = Id;

        jobSchedule.RunOn = RunOn;
        jobSchedule.Parameters.AddRange(ParameterValues);

        Result = await _jobScheduleService.CreateOrUpdateAsync(jobSchedule);
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private Func<AutomationSchedule, bool> BuildScheduleFilter(IReadOnlyCollection<AutomationJobSchedule> jobSchedules)
    {
        // A schedule is hidden when any job schedule other than this one, compared by Id, already
        // uses it. Example: editing Id 5, which uses schedule 10, while Id 7 uses schedule 11,
        // keeps schedule 10 and hides schedule 11.
        return schedule => jobSchedules.Any(js => js.Id != Id && js.ScheduleId == schedule.Id) is false;
    }
}
