using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A runbook of an automation account. Draft and Content are separate rows, one each at
    /// most, loaded on demand.
    /// </summary>
    public sealed class AutomationRunbook : AutomationEntity
    {
        public AutomationRunbook(string name)
            : base(name)
        {
        }

        public AutomationRunbookContent? Content { get; set; }

        public AutomationRunbookDraft? Draft { get; set; }

        public string LastModifiedBy { get; set; } = string.Empty;

        public string Location { get; set; } = string.Empty;

        public LogActivityTrace LogActivityTrace { get; set; }

        public bool LogProgress { get; set; }

        public bool LogVerbose { get; set; }

        public List<string> OutputTypes { get; set; } = [];

        public List<RunbookParameterDefinition> Parameters { get; set; } = [];

        public AutomationRunbookType RunbookType { get; set; }

        public AutomationRunbookState State { get; set; }

        /// <summary>
        /// Tag name to tag value, as Azure keeps them.
        /// </summary>
        public Dictionary<string, string> Tags { get; set; } = [];
    }
}
