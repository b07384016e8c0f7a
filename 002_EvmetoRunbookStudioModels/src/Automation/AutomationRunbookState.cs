/*
 * Lifecycle states a runbook can be in, with Unknown as the zero default.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public enum AutomationRunbookState
    {
        Unknown = 0,
        New = 1,
        Edit = 2,
        Published = 3,
    }
}
