namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// Links a runbook to a schedule. Named after the schedule; JobScheduleId is the id Azure
    /// knows the link by.
    /// </summary>
    public sealed class AutomationJobSchedule : AutomationEntity
    {
        public AutomationJobSchedule(string name)
            : base(name)
        {
        }

        public Guid JobScheduleId { get; set; }

        /// <summary>
        /// Runbook parameter name to value.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = [];

        public AutomationRunbook Runbook { get; set; } = null!;

        public int RunbookId { get; set; }

        public string RunbookName { get; set; } = string.Empty;

        /// <summary>
        /// "Azure" or empty to run in Azure, otherwise the hybrid worker group name.
        /// </summary>
        public string RunOn { get; set; } = string.Empty;

        public AutomationSchedule Schedule { get; set; } = null!;

        public int ScheduleId { get; set; }

        public string ScheduleName { get; set; } = string.Empty;
    }
}
