/*
 * Maps Azure Automation schedule data from the management SDK onto the local AutomationSchedule
 * entity. CreateEntity builds a new entity from the name and full resource id, then fills it
 * through UpdateEntity. UpdateEntity overwrites the scalar fields and marks the entity
 * Synchronized, then picks at most one advanced schedule kind. Timestamps lose their milliseconds,
 * and the far-future expiry the service uses for no expiry is stored as null.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationScheduleDataExtensions
{
    public static AutomationSchedule CreateEntity(this AutomationScheduleData source)
    {
        var entity = new AutomationSchedule(source.Name) { ResourceId = source.Id.ToString() };
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        source.UpdateEntity(entity);
        return entity;
    }

    public static void UpdateEntity(this AutomationScheduleData source, AutomationSchedule entity)
    {
        // A missing description is stored as an empty string, and a missing enabled flag below
        // counts as disabled.
        entity.Description = source.Description ?? string.Empty;
        entity.StartOn = source.StartOn?.TrimMilliseconds();
        entity.ExpireOn = ConvertExpiryTime(source.ExpireOn);
        entity.NextRunOn = source.NextRunOn?.TrimMilliseconds();
        entity.IsEnabled = source.IsEnabled ?? false;
        entity.Interval = source.Interval?.ToInt();
        entity.Frequency = ConvertToLocal(source.Frequency);
        // Every call marks the entity Synchronized, including the copy made after a remote create
        // or update.
        entity.SyncStatus = SyncStatus.Synchronized;
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();

        // One-time schedules and data without an advanced section leave ScheduleType and the day
        // lists as they were; nothing is cleared.
        if (entity.Frequency == ScheduleFrequency.OneTime || source.AdvancedSchedule == null)
            return;

        // Week days win over month days, which win over monthly occurrences; with WeekDays
        // [Monday] and MonthDays [1], only WeekDays is kept.
        if (source.AdvancedSchedule.WeekDays.Count != 0)
        {
            entity.ScheduleType = ScheduleType.WeekDays;
            entity.WeekDays = source.AdvancedSchedule.WeekDays.ToList();
        }
        else if (source.AdvancedSchedule.MonthDays.Count != 0)
        {
            entity.ScheduleType = ScheduleType.MonthDays;
            entity.MonthDays = source.AdvancedSchedule.MonthDays.ToList();
        }
        else if (source.AdvancedSchedule.MonthlyOccurrences.Count != 0)
        {
            entity.ScheduleType = ScheduleType.MonthlyOccurrences;
            // Each occurrence's day is kept as its string form, and its occurrence number is
            // copied as is.
            entity.MonthlyOccurrences = source.AdvancedSchedule.MonthlyOccurrences
                .Select(x => new MonthlyOccurrence(x.Day.ToString(), x.Occurrence))
                .ToList();
        }

        return;

        // Any value whose UTC year is 9999 becomes null; a null input stays null, and an expiry
        // such as 2030-01-01 is kept unchanged.
        DateTimeOffset? ConvertExpiryTime(DateTimeOffset? value)
        {
            // Checking for the 'magic' 9999-12-31T23:59:59.0000000+00:00 date time that indicates 'no expiry'
            return value?.ToUniversalTime().Year != DateTimeOffset.MaxValue.Year ? value : null;
        }

        // Each known frequency maps to its local counterpart; null or any other value falls
        // through to OneTime.
        ScheduleFrequency ConvertToLocal(AutomationScheduleFrequency? frequency)
        {
            if (frequency == AutomationScheduleFrequency.Minute)
                return ScheduleFrequency.Minute;

            if (frequency == AutomationScheduleFrequency.Hour)
                return ScheduleFrequency.Hour;

            if (frequency == AutomationScheduleFrequency.Day)
                return ScheduleFrequency.Day;

            if (frequency == AutomationScheduleFrequency.Week)
                return ScheduleFrequency.Week;

            if (frequency == AutomationScheduleFrequency.Month)
                return ScheduleFrequency.Month;

            return ScheduleFrequency.OneTime;
        }
    }
}
