namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class AutomationWebhook : AutomationEntity
    {
        public AutomationWebhook(string name)
            : base(name)
        {
        }

        public DateTimeOffset? ExpiresOn { get; set; }

        public bool IsEnabled { get; set; }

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

        /// <summary>
        /// The webhook's address; Azure shows it only once, when the webhook is created.
        /// </summary>
        public string Uri { get; set; } = string.Empty;
    }
}
