/*
 * Holds the editable state of a monthly schedule as change-notifying properties, seeded from an
 * existing schedule or from defaults when none is given; each setter raises a notification only
 * when the value actually changes.
 */
using System.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class MonthlyScheduleViewModel : ReactiveObject
{
    private string _day;
    private bool _lastDayOfMonth;
    private int[] _monthDays;
    private int? _occurrence;
    private ScheduleType _scheduleType;
    private ValidationResult _validationResult = new();

    public MonthlyScheduleViewModel(AutomationSchedule schedule = null)
    {
        // Without a schedule the defaults are month-days mode, no days, Sunday and occurrence -1.
        ScheduleType = schedule?.ScheduleType ?? ScheduleType.MonthDays;
        MonthDays = schedule?.MonthDays.ToArray() ?? [];
        // A -1 entry in the month days marks the last day of the month; that entry also stays in
        // MonthDays, so the two properties overlap.
        LastDayOfMonth = schedule?.MonthDays.Contains(-1) ?? false;

        // Only the first monthly occurrence is loaded; any further occurrences are not represented
        // in this view model.
        MonthlyOccurrence monthDayOfWeek = schedule?.MonthlyOccurrences.FirstOrDefault();
        Day = monthDayOfWeek?.Day ?? "Sunday";
        Occurrence = monthDayOfWeek?.Occurrence ?? -1;
    }

    public string Day
    {
        get => _day;
        set => this.RaiseAndSetIfChanged(ref _day, value);
    }

    public bool LastDayOfMonth
    {
        get => _lastDayOfMonth;
        set => this.RaiseAndSetIfChanged(ref _lastDayOfMonth, value);
    }
    public int[] MonthDays
    {
        get => _monthDays;
        set => this.RaiseAndSetIfChanged(ref _monthDays, value);
    }

    public int? Occurrence
    {
        get => _occurrence;
        set => this.RaiseAndSetIfChanged(ref _occurrence, value);
    }

    public ScheduleType ScheduleType
    {
        get => _scheduleType;
        set => this.RaiseAndSetIfChanged(ref _scheduleType, value);
    }

    [NoChangeTracking]
    public ValidationResult ValidationResult
    {
        get => _validationResult;
        set => this.RaiseAndSetIfChanged(ref _validationResult, value);
    }


}
