/*
 * Classifies runbook types and derives each type's file extension and dialog filter. IsGraphical
 * is the base test. IsScripted is its complement except for Unknown, and the extension and filter
 * methods check graphical first, then Python, and fall back to PowerShell.
 */
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class AutomationRunbookTypeExtensions
    {
        /// <summary>
        /// Two filter entries joined by '|', so a dialog lists both graphical formats; each entry
        /// is a description followed by its pattern.
        /// </summary>
        private const string GraphicalRunbookFileFilter = "Evmeto Runbook Files (*.runbook)|*.runbook" + "|Azure Runbook Files (*.GraphRunbook)|*.GraphRunbook";
        private const string PowerShellFileFilter = "PowerShell Files (*.ps1)|*.ps1";
        private const string PythonFileFilter = "Python Files (*.py)|*.py";

        /// <summary>
        /// Graph is the older name of a graphical PowerShell Workflow runbook.
        /// </summary>
        public static bool IsGraphical(this AutomationRunbookType runbookType)
        {
            switch (runbookType)
            {
                case AutomationRunbookType.Graph:
                case AutomationRunbookType.GraphPowerShellWorkflow:
                case AutomationRunbookType.GraphPowerShell:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Script is the older name of a textual PowerShell Workflow runbook. Unknown is neither
        /// graphical nor scripted.
        /// </summary>
        public static bool IsScripted(this AutomationRunbookType runbookType)
        {
            // For example, Python3 is neither graphical nor Unknown, so it counts as scripted,
            // while GraphPowerShell is graphical and so does not.
            return runbookType != AutomationRunbookType.Unknown && !runbookType.IsGraphical();
        }

        private static bool IsPython(this AutomationRunbookType runbookType)
        {
            return runbookType == AutomationRunbookType.Python2 || runbookType == AutomationRunbookType.Python3;
        }

        /// <summary>
        /// True for the textual workflow kinds (Script, PowerShellWorkflow) and the graphical ones
        /// (Graph, GraphPowerShellWorkflow); GraphPowerShell is graphical but not a workflow.
        /// </summary>
        public static bool SupportsWorkflow(this AutomationRunbookType runbookType)
        {
            switch (runbookType)
            {
                case AutomationRunbookType.Script:
                case AutomationRunbookType.Graph:
                case AutomationRunbookType.PowerShellWorkflow:
                case AutomationRunbookType.GraphPowerShellWorkflow:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The extension keeps its leading dot, as the save dialogs are given it.
        /// </summary>
        public static string GetDefaultExtension(this AutomationRunbookType runbookType)
        {
            if (runbookType.IsGraphical())
            {
                return ".runbook";
            }

            // Any type that is neither graphical nor Python gets .ps1, Unknown included.
            return runbookType.IsPython() ? ".py" : ".ps1";
        }

        public static string GetRunbookFileFilter(this AutomationRunbookType runbookType)
        {
            if (runbookType.IsGraphical())
            {
                return GraphicalRunbookFileFilter;
            }

            // Checks in the same order as the extension, so Unknown also falls through to the
            // PowerShell filter.
            return runbookType.IsPython() ? PythonFileFilter : PowerShellFileFilter;
        }
    }
}
