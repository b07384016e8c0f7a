/*
 * A runbook document whose content is an Infragistics TextDocument script.
 */
#nullable enable

using Infragistics.Documents;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IScriptedRunbookViewModel : IRunbookViewModel
{
    TextDocument Script { get; }
}
