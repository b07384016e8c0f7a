/*
 * Runbook whose body is kept as raw script text; it starts as the PowerShell runbook type with an
 * empty script.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class ScriptedRunbook : RunbookBase, IScriptedRunbook
    {
        public ScriptedRunbook(string id = null)
            : base(id)
        {
            RunbookType = AutomationRunbookType.PowerShell;
            Script = string.Empty;
        }

        /// <summary>
        /// Runbook file text contents
        /// </summary>
        public string Script { get; set; }
    }
}
