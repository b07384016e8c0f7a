namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A job of a runbook as Azure reports it. Times stay null until Azure reports them.
    /// </summary>
    public sealed class AutomationRunbookJob
    {
        public AutomationRunbookJob(Guid jobId)
        {
            JobId = jobId;
        }

        public string AutomationAccountName { get; set; } = string.Empty;

        public DateTimeOffset? CreationTime { get; set; }

        public DateTimeOffset? EndTime { get; set; }

        public string Exception { get; set; } = string.Empty;

        public Guid JobId { get; }

        /// <summary>
        /// A job's resource name in Azure is its id.
        /// </summary>
        public string JobName => JobId.ToString("D");

        public DateTimeOffset? LastModifiedTime { get; set; }

        public DateTimeOffset? LastStatusModifiedTime { get; set; }

        public Dictionary<string, string> Parameters { get; set; } = [];

        public string ResourceGroupName { get; set; } = string.Empty;

        public string RunbookName { get; set; } = string.Empty;

        /// <summary>
        /// Empty when the job ran in Azure, otherwise the hybrid worker group name.
        /// </summary>
        public string RunOn { get; set; } = string.Empty;

        public string StartedBy { get; set; } = string.Empty;

        public DateTimeOffset? StartTime { get; set; }

        public JobStatus Status { get; set; }

        public string StatusDetails { get; set; } = string.Empty;

        public Guid SubscriptionId { get; set; }
    }
}
