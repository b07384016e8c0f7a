namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// The published content of a runbook, one per runbook at most.
    /// </summary>
    public sealed class AutomationRunbookContent
    {
        public string Content { get; set; } = string.Empty;

        public int Id { get; set; }

        public AutomationRunbook Runbook { get; set; } = null!;

        public int RunbookId { get; set; }
    }
}
