/*
 * Drives local runbook files through the document manager and the serializer: opening a file adds
 * a view model chosen by its kind, edits go through that view model, and saves write with the
 * serializer and then record the path for the recent files. A second Studio.Start over the same
 * app data reads that list back, which shows it was stored. The other tests save a schema 1.3
 * scripted .runbook back to its file, and a graphical runbook whose activity stroke colour was
 * cleared, and read each again.
 */
using System.IO;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Documents;

/// <summary>
/// Local runbook files: a graphical .runbook file and a .ps1 script opened, edited, saved and
/// found again in the recent files at the next start. Save and Save As show a busy cursor (and
/// Save As a file dialog), which need Windows, so both are taken from beneath them: the
/// serializer writes the file and the document manager records it, as the document's OnSave does.
/// </summary>
public class LocalRunbookFileTests
{
    [Fact]
    public void LocalRunbooks_AreOpenedEditedSaved_AndListedAsRecentAtTheNextStart()
    {
        var studio = Studio.Start();
        var folder = Directory.CreateTempSubdirectory().FullName;
        var scriptPath = Path.Combine(folder, "Backup.ps1");
        File.WriteAllText(scriptPath, "Write-Output 'backup'");
        var graphPath = Path.Combine(folder, "Restart service.runbook");
        var runbook = new GraphicalRunbook { Name = "Restart service", RunbookType = AutomationRunbookType.GraphPowerShell };
        runbook.AddOrUpdate(new WorkflowScriptActivity { Name = "Get status", Process = "Get-Service -Name Spooler" });
        // The graphical file is written before it is opened, so it exists on disk as a previously
        // saved runbook would.
        studio.Serializer.SerializeToFile(runbook, graphPath);

        studio.Documents.OpenRunbook(scriptPath);
        studio.Documents.OpenRunbook(graphPath);

        // Documents keep the order they were opened in, with the script first and the graph last.
        var script = Assert.IsType<ScriptedRunbookViewModel>(studio.Documents.Documents.Items.First());
        Assert.Equal(("Backup", AutomationRunbookType.PowerShell, "Write-Output 'backup'"), (script.RunbookName, script.RunbookType, script.Runbook.Script));
        var graph = Assert.IsType<GraphicalRunbookViewModel>(studio.Documents.Documents.Items.Last());
        Assert.Equal(["Get status"], graph.Activities.Select(x => x.Model.Name));
        // A freshly opened file starts unchanged, so the IsChanged check after the junction shows
        // the edit alone set it.
        Assert.False(graph.IsChanged);

        // Subscribe runs the reactive command, which adds a junction as the runbook's second
        // activity.
        graph.AddJunctionActivity.Execute().Subscribe();
        Assert.True(graph.IsChanged);
        studio.Serializer.SerializeToFile(graph.Runbook, graphPath, true);
        // Recording the save here takes the place of the document's OnSave, which records the path
        // for the recent files.
        studio.Documents.UpdateRecentlySaved(graph);
        var copyPath = Path.Combine(folder, "Backup copy.ps1");
        studio.Serializer.SerializeToFile(script.Runbook, copyPath, true);
        // Opening already recorded both original files; this adds the copy under its new path as a
        // third entry with the script's name.
        studio.Documents.UpdateRecentlySaved(script.Runbook, copyPath);

        var saved = Assert.IsAssignableFrom<IGraphicalRunbook>(studio.Serializer.DeserializeFromFile(graphPath));
        Assert.Equal(["Get status", "Junction"], saved.Activities.Select(x => x.Name));
        var copy = Assert.IsAssignableFrom<IScriptedRunbook>(studio.Serializer.DeserializeFromFile(copyPath));
        Assert.Equal(("Backup", "Write-Output 'backup'"), (copy.Name, copy.Script));

        // A new Studio reads the recent files back from the same app data.
        var next = Studio.Start();
        // The recent-files cache holds no order of its own.
        var recent = next.Documents.RecentFiles.Items.Where(x => x.FilePath.StartsWith(folder))
            .Select(x => (x.FilePath, x.RunbookType, x.Name)).OrderBy(x => x.FilePath, StringComparer.Ordinal);
        (string, AutomationRunbookType, string)[] expected =
        [
            (scriptPath, AutomationRunbookType.PowerShell, "Backup"),
            (graphPath, AutomationRunbookType.GraphPowerShell, "Restart service"),
            (copyPath, AutomationRunbookType.PowerShell, "Backup"),
        ];
        // Both sides are sorted the same way by ordinal path, so only the set of entries is
        // compared.
        Assert.Equal(expected.OrderBy(x => x.Item1, StringComparer.Ordinal), recent);
    }

    /// <summary>
    /// A scripted runbook kept in a .runbook file, as earlier versions wrote it (schema 1.3),
    /// opened, edited and saved back to its file.
    /// </summary>
    [Fact]
    public void ScriptedRunbookFile_OfAnEarlierVersion_IsSavedBackAndReadAgain()
    {
        var studio = Studio.Start();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Backup.runbook");
        // The older format wraps a base64-encoded JSON definition inside an outer JSON object that
        // carries SchemaVersion 1.3.
        var definition = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("""{"Name":"Backup","RunbookType":"PowerShell","Script":"Write-Output 'backup'"}"""));
        File.WriteAllText(path, $$"""{"RunbookType":"PowerShell","SchemaVersion":1.3,"RunbookDefinition":"{{definition}}"}""");

        studio.Documents.OpenRunbook(path);
        var script = Assert.IsType<ScriptedRunbookViewModel>(studio.Documents.Documents.Items.Single());
        script.Runbook.Script += Environment.NewLine + "Write-Output 'done'";
        // The edited script is saved to the same .runbook path it was read from.
        studio.Serializer.SerializeToFile(script.Runbook, path, true);

        var saved = Assert.IsAssignableFrom<IScriptedRunbook>(studio.Serializer.DeserializeFromFile(path));
        // Reading back must give the edited script under the same name and type.
        Assert.Equal(("Backup", AutomationRunbookType.PowerShell, "Write-Output 'backup'" + Environment.NewLine + "Write-Output 'done'"),
                     (saved.Name, saved.RunbookType, saved.Script));
    }

    [Fact]
    public void GraphicalRunbook_WithAnActivityColourCleared_OpensAgainAfterItIsSaved()
    {
        var studio = Studio.Start();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Cleanup.runbook");
        var runbook = new GraphicalRunbook { Name = "Cleanup", RunbookType = AutomationRunbookType.GraphPowerShell };
        runbook.AddOrUpdate(new WorkflowScriptActivity { Name = "Get status", Process = "Get-Service -Name Spooler", StrokeColor = "#FF1E90FF" });
        studio.Serializer.SerializeToFile(runbook, path);
        studio.Documents.OpenRunbook(path);
        var graph = Assert.IsType<GraphicalRunbookViewModel>(studio.Documents.Documents.Items.Single());

        // The cleared colour is null, and that null must survive the save and a fresh open.
        graph.Activities.Single().StrokeColor = null;
        studio.Serializer.SerializeToFile(graph.Runbook, path, true);

        var next = Studio.Start();
        next.Documents.OpenRunbook(path);
        // The reopened document is picked by its file path among the new studio's documents.
        var reopened = Assert.IsType<GraphicalRunbookViewModel>(next.Documents.Documents.Items.Single(x => x.FilePath == path));
        Assert.Null(reopened.Activities.Single().StrokeColor);
    }
}
