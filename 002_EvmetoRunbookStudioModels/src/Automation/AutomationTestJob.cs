/*
 * Plain data record for one test run of a runbook, holding its timestamps, input parameters,
 * current status and any error text.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public sealed class AutomationTestJob
    {
        public DateTimeOffset? CreateTime { get; set; }

        public string Exception { get; set; } = string.Empty;

        public DateTimeOffset? LastModifiedTime { get; set; }

        public DateTimeOffset? LastStatusModifiedTime { get; set; }

        /// <summary>
        /// Maps parameter names to string values and starts as an empty dictionary, not null.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = [];

        public DateTimeOffset? StartTime { get; set; }

        public JobStatus Status { get; set; }

        public string StatusDetails { get; set; } = string.Empty;
    }
}
