using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// The draft of a runbook, one per runbook at most. Parameters and output types are the
    /// draft's own copies, apart from the published runbook's.
    /// </summary>
    public sealed class AutomationRunbookDraft
    {
        public DateTimeOffset? CloudCreatedOn { get; set; }

        public DateTimeOffset? CloudLastModifiedOn { get; set; }

        public string Content { get; set; } = string.Empty;

        public int Id { get; set; }

        public bool IsInEditMode { get; set; }

        public List<string> OutputTypes { get; set; } = [];

        public List<RunbookParameterDefinition> Parameters { get; set; } = [];

        public AutomationRunbook Runbook { get; set; } = null!;

        public int RunbookId { get; set; }
    }
}
