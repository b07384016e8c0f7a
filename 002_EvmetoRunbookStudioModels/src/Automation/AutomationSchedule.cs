namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A schedule asset. Which of WeekDays, MonthDays and MonthlyOccurrences applies is told by
    /// ScheduleType; month day -1 stands for the last day of the month.
    /// </summary>
    public sealed class AutomationSchedule : AutomationEntity
    {
        public AutomationSchedule(string name)
            : base(name)
        {
        }

        public DateTimeOffset? ExpireOn { get; set; }

        public ScheduleFrequency Frequency { get; set; }

        public int? Interval { get; set; }

        public bool IsEnabled { get; set; }

        public List<int> MonthDays { get; set; } = [];

        public List<MonthlyOccurrence> MonthlyOccurrences { get; set; } = [];

        public DateTimeOffset? NextRunOn { get; set; }

        public ScheduleType ScheduleType { get; set; }

        public DateTimeOffset? StartOn { get; set; }

        public List<string> WeekDays { get; set; } = [];
    }
}
