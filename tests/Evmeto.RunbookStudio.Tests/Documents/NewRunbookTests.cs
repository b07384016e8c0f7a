/*
 * Runs each of the five new-runbook menu commands once and checks the documents they open, in
 * order. It checks their runbook types, that the two graphical kinds get GraphicalRunbookViewModel
 * and the three script kinds ScriptedRunbookViewModel, and that names count up from Untitled.
 */
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Documents;

public class NewRunbookTests
{
    [Fact]
    public void NewRunbookMenu_OpensEachKindUnsavedInItsEditor()
    {
        var studio = Studio.Start();
        // The menu works only through the document manager; each command adds an unsaved document
        // to it.
        var menu = new NewRunbookMenuViewModel(studio.Documents);

        menu.NewGraphPowerShellRunbook.Execute(null);
        menu.NewGraphPowerShellWorkflowRunbook.Execute(null);
        menu.NewPowerShellRunbook.Execute(null);
        menu.NewPowerShellWorkflowRunbook.Execute(null);
        menu.NewPythonRunbook.Execute(null);

        // The documents come out in the order the commands ran above.
        var documents = studio.Documents.Documents.Items.Cast<IRunbookViewModel>().ToList();
        Assert.Equal(
            [AutomationRunbookType.GraphPowerShell, AutomationRunbookType.GraphPowerShellWorkflow, AutomationRunbookType.PowerShell, AutomationRunbookType.PowerShellWorkflow, AutomationRunbookType.Python3],
            documents.Select(x => x.RunbookType));
        // Take(2) and Skip(2) split the list at the boundary between graphical and script kinds
        // that the order of the commands above sets.
        Assert.All(documents.Take(2), x => Assert.IsAssignableFrom<IGraphicalRunbook>(Assert.IsType<GraphicalRunbookViewModel>(x).Runbook));
        Assert.All(documents.Skip(2), x => Assert.IsAssignableFrom<IScriptedRunbook>(Assert.IsType<ScriptedRunbookViewModel>(x).Runbook));
        // Unsaved runbooks are numbered, have no file and count as changed, so closing asks to save.
        Assert.Equal(["Untitled", "Untitled-1", "Untitled-2", "Untitled-3", "Untitled-4"], documents.Select(x => x.RunbookName));
        Assert.All(documents, x => Assert.True(string.IsNullOrEmpty(x.FilePath) && x.IsChanged));
    }
}
