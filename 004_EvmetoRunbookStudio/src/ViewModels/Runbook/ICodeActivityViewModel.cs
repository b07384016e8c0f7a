/*
 * Adds a script block, an output type name and a read-only workflow flag to a loopable activity.
 */
#nullable enable

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ICodeActivityViewModel : ILoopableActivityViewModel
{
    string ScriptBlock { get; set; }
    bool IsPowerShellWorkflow { get; }
    string OutputTypeName { get; set; }
}
