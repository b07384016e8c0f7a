/*
 * Runbook whose content is a single settable Script string.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IScriptedRunbook : IRunbook
    {
        string Script { get; set; }
    }
}
