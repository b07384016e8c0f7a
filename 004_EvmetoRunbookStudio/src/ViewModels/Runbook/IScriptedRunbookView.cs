/*
 * Lets a view model ask the scripted runbook view to select everything.
 */
#nullable enable

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IScriptedRunbookView
{
    void SelectAll();
}
