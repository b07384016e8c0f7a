/*
 * Exposes one command per runbook type for the new-runbook menu. Each command calls the document
 * manager's NewRunbook with a fixed AutomationRunbookType. Nothing else is stored on the instance.
 */
using System.Windows.Input;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class NewRunbookMenuViewModel : ReactiveObject
{
    public NewRunbookMenuViewModel(IDocumentManager documentManager)
    {
        EnsureThat.Ensure.Any.IsNotNull(documentManager, nameof(documentManager));

        // Each lambda captures the documentManager parameter rather than a field, so the commands
        // keep it reachable for as long as they exist.
        NewGraphPowerShellWorkflowRunbook = ReactiveCommand.Create(() => { documentManager.NewRunbook(AutomationRunbookType.GraphPowerShellWorkflow); });
        NewPowerShellWorkflowRunbook = ReactiveCommand.Create(() => { documentManager.NewRunbook(AutomationRunbookType.PowerShellWorkflow); });
        NewGraphPowerShellRunbook = ReactiveCommand.Create(() => { documentManager.NewRunbook(AutomationRunbookType.GraphPowerShell); });
        NewPowerShellRunbook = ReactiveCommand.Create(() => { documentManager.NewRunbook(AutomationRunbookType.PowerShell); });
        NewPythonRunbook = ReactiveCommand.Create(() => { documentManager.NewRunbook(AutomationRunbookType.Python3); });
    }

    public ICommand NewGraphPowerShellRunbook { get; }
    public ICommand NewGraphPowerShellWorkflowRunbook { get; }
    public ICommand NewPowerShellRunbook { get; }
    public ICommand NewPowerShellWorkflowRunbook { get; }
    public ICommand NewPythonRunbook { get; }
}
