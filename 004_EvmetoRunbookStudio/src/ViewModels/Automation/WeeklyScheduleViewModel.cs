/*
 * Holds seven day-of-week flags for a weekly schedule, set from the schedule's WeekDays names and
 * turned back into a list of names by GetDaysOfWeek. Each flag raises change notifications, so the
 * view can bind check boxes to it. Schedule and ValidationResult carry NoChangeTracking, unlike
 * the day flags.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class WeeklyScheduleViewModel : ReactiveObject
{
    private bool _friday;
    private bool _monday;
    private bool _saturday;
    private AutomationSchedule _schedule;

    private bool _sunday;
    private bool _thursday;
    private bool _tuesday;
    /// <summary>
    /// Starts as an empty FluentValidation result, which has no errors and reports IsValid as true
    /// until a real result is assigned.
    /// </summary>
    private ValidationResult _validationResult = new();
    private bool _wednesday;

    /// <summary>
    /// When there is no schedule, or its WeekDays is null, every day flag starts false.
    /// </summary>
    public WeeklyScheduleViewModel(AutomationSchedule schedule = null)
    {
        Schedule = schedule;
        // The match ignores case, so a stored "monday" or "MONDAY" still sets the flag; any entry
        // that is not one of the seven day names sets no flag.
        Monday = Schedule?.WeekDays?.Contains("Monday", StringComparer.OrdinalIgnoreCase) ?? false;
        Tuesday = Schedule?.WeekDays?.Contains("Tuesday", StringComparer.OrdinalIgnoreCase) ?? false;
        Wednesday = Schedule?.WeekDays?.Contains("Wednesday", StringComparer.OrdinalIgnoreCase) ?? false;
        Thursday = Schedule?.WeekDays?.Contains("Thursday", StringComparer.OrdinalIgnoreCase) ?? false;
        Friday = Schedule?.WeekDays?.Contains("Friday", StringComparer.OrdinalIgnoreCase) ?? false;
        Saturday = Schedule?.WeekDays?.Contains("Saturday", StringComparer.OrdinalIgnoreCase) ?? false;
        Sunday = Schedule?.WeekDays?.Contains("Sunday", StringComparer.OrdinalIgnoreCase) ?? false;
    }

    public bool Friday
    {
        get => _friday;
        set => this.RaiseAndSetIfChanged(ref _friday, value);
    }

    public bool Monday
    {
        get => _monday;
        set => this.RaiseAndSetIfChanged(ref _monday, value);
    }

    public bool Saturday
    {
        get => _saturday;
        set => this.RaiseAndSetIfChanged(ref _saturday, value);
    }

    [NoChangeTracking]
    public AutomationSchedule Schedule
    {
        get => _schedule;
        set => this.RaiseAndSetIfChanged(ref _schedule, value);
    }

    public bool Sunday
    {
        get => _sunday;
        set => this.RaiseAndSetIfChanged(ref _sunday, value);
    }

    public bool Thursday
    {
        get => _thursday;
        set => this.RaiseAndSetIfChanged(ref _thursday, value);
    }

    public bool Tuesday
    {
        get => _tuesday;
        set => this.RaiseAndSetIfChanged(ref _tuesday, value);
    }

    [NoChangeTracking]
    public ValidationResult ValidationResult
    {
        get => _validationResult;
        set => this.RaiseAndSetIfChanged(ref _validationResult, value);
    }

    public bool Wednesday
    {
        get => _wednesday;
        set => this.RaiseAndSetIfChanged(ref _wednesday, value);
    }

    /// <summary>
    /// Rebuilds the names from the flags in fixed Monday-to-Sunday order with fixed capitalisation,
    /// whatever the order or case in the source. For example, WeekDays of "sunday" and "MONDAY"
    /// come back as "Monday" and "Sunday". With no flag set, the result is an empty list, not null.
    /// </summary>
    public System.Collections.Generic.List<string> GetDaysOfWeek()
    {
        System.Collections.Generic.List<string> days = new();

        if (Monday)
        {
            days.Add("Monday");
        }
        if (Tuesday)
        {
            days.Add("Tuesday");
        }
        if (Wednesday)
        {
            days.Add("Wednesday");
        }
        if (Thursday)
        {
            days.Add("Thursday");
        }
        if (Friday)
        {
            days.Add("Friday");
        }
        if (Saturday)
        {
            days.Add("Saturday");
        }
        if (Sunday)
        {
            days.Add("Sunday");
        }

        return days;
    }
}
