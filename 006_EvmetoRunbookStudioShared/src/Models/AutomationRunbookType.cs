/*
 * Runbook kinds have no explicit values, so Unknown is 0 and is the default for an unset field.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum AutomationRunbookType
    {
        Unknown,
        Script,
        Graph,
        PowerShellWorkflow,
        PowerShell,
        GraphPowerShellWorkflow,
        GraphPowerShell,
        Python2,
        Python3,
        PowerShell7,
        PowerShell72,
    }
}
