/*
 * Enumerations that say how often a schedule recurs and which kind of recurrence rule it follows.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public enum ScheduleFrequency
    {
        Day,
        Hour,
        Minute,
        Month,
        OneTime,
        Week,
    }

    public enum ScheduleType
    {
        WeekDays,
        MonthDays,
        MonthlyOccurrences,
    }
}
