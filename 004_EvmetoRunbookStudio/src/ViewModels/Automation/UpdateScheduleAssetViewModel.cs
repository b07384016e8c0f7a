/*
 * Edit dialog for an automation schedule that lets the user change only the enabled flag and the
 * description, while the name and expiry are shown read-only. DoSave sends those two values to the
 * schedule service as an anonymous object, together with the original schedule, and keeps the
 * returned value in Result.
 */
using System;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class UpdateScheduleAssetViewModel : SaveDialogWindowBase
{
    private readonly IAutomationScheduleService _scheduleService;
    private readonly AutomationSchedule _schedule;
    private string _description;
    private bool _isEnabled;

    public UpdateScheduleAssetViewModel(AutomationSchedule schedule,
                                        IAutomationScheduleService scheduleService,
                                        IMessageService messageService) : base(messageService)
    {
        _scheduleService = Ensure.Any.IsNotNull(scheduleService, nameof(scheduleService));
        // The schedule is kept only so DoSave can pass it along; the edits travel separately and
        // are never written onto this object.
        _schedule = Ensure.Any.IsNotNull(schedule, nameof(schedule));

        ScheduleName = schedule.Name;
        ExpirationDate = schedule.ExpireOn;
        IsEnabled = schedule.IsEnabled;
        Description = schedule.Description;
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public DateTimeOffset? ExpirationDate { get; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    public string ScheduleName { get; }

    protected override async Task DoSave()
    {
        // The anonymous object's property names, IsEnabled and Description, come from this view
        // model's own properties.
        Result = await _scheduleService.UpdateAsync(_schedule, new { IsEnabled, Description });
    }
}
