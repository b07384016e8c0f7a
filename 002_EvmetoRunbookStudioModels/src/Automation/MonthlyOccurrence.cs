/*
 * Immutable pair of a day name and an optional occurrence number, describing one monthly
 * recurrence entry.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class MonthlyOccurrence
    {
        public MonthlyOccurrence(string day, int? occurrence)
        {
            Day = day;
            Occurrence = occurrence;
        }

        public string Day { get; }

        public int? Occurrence { get; }
    }
}
