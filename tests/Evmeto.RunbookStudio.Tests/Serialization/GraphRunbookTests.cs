/*
 * Round-trips a designer runbook through two paths and checks that activities, links, conditions
 * and parameters survive. BuildRunbook makes a three-activity runbook with a conditional pipeline
 * link, a sequence link and two parameters. One path serializes and deserializes it with
 * AzureRunbookSerializer. The other converts it to a cloud graph, serializes that graph, extracts
 * the runbook definition and converts it back without the designer copy. Both paths share the
 * activity and parameter checks; only the serializer path is also checked for the graphical form
 * of the condition.
 */
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Splat;
using Xunit;
using CloudRunbookSerializer = Evmeto.Azure.GraphRunbook.Model.Serialization.RunbookSerializer;
using CloudRunbookType = Evmeto.Azure.GraphRunbook.Model.Serialization.RunbookType;

namespace Evmeto.RunbookStudio.Tests.Serialization;

/// <summary>
/// A designer runbook written as a cloud graph runbook and read back: through the serializer the
/// program uploads and downloads with, and through the cloud graph alone, as a runbook without
/// the embedded designer copy is read.
/// </summary>
public class GraphRunbookTests
{
    /// <summary>
    /// The condition's text. The graphical comparison built in BuildRunbook states the same test:
    /// the Status of "Get status" equals "Failed".
    /// </summary>
    private const string Condition = "$ActivityOutput['Get status'].Status -eq 'Failed'";

    [Fact]
    public void AzureSerializer_KeepsActivitiesLinksWithTheirConditionAndParameters()
    {
        var (source, code, script, junction) = BuildRunbook();
        // The serializer the program uploads and downloads with, here on default options.
        var serializer = new AzureRunbookSerializer(CreateDiscoveryService(), new AzureSerializerOptions());

        var text = serializer.Serialize(source);
        // The result must be a GraphicalRunbook, not just any runbook.
        var result = Assert.IsType<GraphicalRunbook>(serializer.Deserialize(text));

        Assert.Equal(source.RunbookType, result.RunbookType);
        AssertActivities(result, code, script, junction);
        // Links are found by the parent id, so this relies on the activity ids surviving the round
        // trip.
        var conditional = result.Links.Single(x => x.ParentActivity == code.Id);
        Assert.Equal(script.Id, conditional.ChildActivity);
        Assert.Equal(LinkType.Pipeline, conditional.LinkType);
        Assert.True(conditional.Condition.IsEnabled);
        Assert.Equal(Condition, conditional.Condition.Expression);
        // The graphical form is rebuilt as a comparison, with the operands and operator the
        // condition was built with.
        var comparison = Assert.IsType<GraphicalComparisonCondition>(conditional.Condition.GraphicalCondition);
        Assert.Equal(ConditionOperator.EqualTo, comparison.Operator);
        var output = Assert.IsType<ActivityOutputDataSource>(comparison.LeftOperand);
        Assert.Equal(("Get status", "Status"), (output.ActivityName, output.Path));
        Assert.Equal("Failed", Assert.IsType<ConstantValueDataSource>(comparison.RightOperand).Value);
        var sequence = result.Links.Single(x => x.ParentActivity == script.Id);
        Assert.Equal(junction.Id, sequence.ChildActivity);
        Assert.Equal(LinkType.Sequence, sequence.LinkType);
        // The sequence link was built without a condition, and one comes back disabled.
        Assert.False(sequence.Condition.IsEnabled);
        AssertParameters(result);
    }

    [Fact]
    public void CloudGraph_ConvertedSerializedAndConvertedBack_KeepsActivitiesLinksWithTheirConditionAndParameters()
    {
        var (source, code, script, junction) = BuildRunbook();
        var discovery = CreateDiscoveryService();

        // Converts the designer runbook into the cloud graph model.
        var graph = new OnPremRunbookConverter(discovery).Convert(source);
        // Writes that graph as a graph-type runbook container.
        var text = CloudRunbookSerializer.Serialize(graph, CloudRunbookType.Graph);
        // Only the definition inside the container is read back.
        var definition = CloudRunbookSerializer.DeserializeRunbookContainer(text).RunbookDefinition;
        // The definition is deserialized and converted back to a designer runbook, without the
        // designer copy the container also holds.
        var result = new AzureRunbookConverter(CloudRunbookSerializer.Deserialize(definition), discovery).Convert();

        AssertActivities(result, code, script, junction);
        // The designer's warning comment, carrying the designer runbook, comes along as one more activity.
        var comment = Assert.IsType<WorkflowScriptActivity>(result.Activities.Single(x => x.Id != code.Id && x.Id != script.Id && x.Id != junction.Id));
        // "<#" opens a PowerShell block comment.
        Assert.StartsWith("<#", comment.Process);
        var conditional = result.Links.Single(x => x.ParentActivity == code.Id);
        Assert.Equal(script.Id, conditional.ChildActivity);
        Assert.Equal(LinkType.Pipeline, conditional.LinkType);
        Assert.True(conditional.Condition.IsEnabled);
        // On this path only the condition's text is checked, not its graphical form.
        Assert.Equal(Condition, conditional.Condition.Expression);
        var sequence = result.Links.Single(x => x.ParentActivity == script.Id);
        Assert.Equal(junction.Id, sequence.ChildActivity);
        Assert.Equal(LinkType.Sequence, sequence.LinkType);
        Assert.False(sequence.Condition.IsEnabled);
        AssertParameters(result);
    }

    /// <summary>
    /// The program's own discovery service, wired as the bootstrapper wires it. The activities
    /// below need no PowerShell discovery.
    /// </summary>
    private static DiscoveryService CreateDiscoveryService()
    {
        // Called before the database factories and file-based services are built, so they work on
        // the test's application data.
        AppData.Use();
        var fileService = new FileService();
        var messageService = new MessageService(Locator.Current);
        var mainDbContextFactory = new MainDbContextFactory();
        var tenants = new TenantService(fileService, messageService, mainDbContextFactory, new AutomationDbContextFactory());
        var modules = new ModulesService(fileService);
        var favorites = new FavoritesService(ApplicationFolders.UserDataFolder, fileService, modules);
        var connections = new SmartConnectionService(fileService, modules, tenants, mainDbContextFactory);
        // The service graph mirrors the bootstrapper: tenants, modules, favourites and smart
        // connections feed the discovery service.
        return new DiscoveryService(connections, favorites, fileService, messageService, modules);
    }

    /// <summary>
    /// Code, then (on a true condition) an inline script, then (in sequence) a junction, with two
    /// input parameters.
    /// </summary>
    private static (GraphicalRunbook Runbook, WorkflowScriptActivity Code, InlineScriptActivity Script, JunctionActivity Junction) BuildRunbook()
    {
        // Positions place the three activities in one column, top to bottom.
        var runbook = new GraphicalRunbook { Name = "Restart service" };
        var code = new WorkflowScriptActivity { Name = "Get status", Description = "Reads the status", Process = "Get-Service -Name $Name", Position = new Position(100, 40) };
        var script = new InlineScriptActivity { Name = "Restart", ScriptBlock = "Restart-Service -Name $using:Name", Position = new Position(100, 200) };
        var junction = new JunctionActivity { Name = "Done", Position = new Position(100, 360) };
        runbook.AddOrUpdate(code);
        runbook.AddOrUpdate(script);
        runbook.AddOrUpdate(junction);

        // The left operand names its activity by name, not by id.
        var comparison = new GraphicalComparisonCondition(new ActivityOutputDataSource("Get status") { Path = "Status" }, ConditionOperator.EqualTo, new ConstantValueDataSource("Failed"));
        // A pipeline link from code to script that runs only when the condition holds.
        runbook.AddOrUpdate(new ActivityLink
        {
            ParentActivity = code.Id,
            ChildActivity = script.Id,
            LinkType = LinkType.Pipeline,
            Condition = new ConditionalExpression { GraphicalCondition = comparison, Expression = Condition, IsEnabled = true },
        });
        // A plain sequence link, with no condition.
        runbook.AddOrUpdate(new ActivityLink { ParentActivity = script.Id, ChildActivity = junction.Id, LinkType = LinkType.Sequence });

        // Name is given no TypeName; AssertParameters expects it back as System.String.
        runbook.AddOrUpdate(new RunbookParameter { Name = "Name", Description = "Service name", IsRequired = true });
        // Retries sits in position 1 with a default of 3 and is not required.
        runbook.AddOrUpdate(new RunbookParameter { Name = "Retries", TypeName = typeof(int).FullName, DefaultValue = 3, Position = 1 });
        return (runbook, code, script, junction);
    }

    private static void AssertActivities(IGraphicalRunbook result, WorkflowScriptActivity code, InlineScriptActivity script, JunctionActivity junction)
    {
        // Each activity is found by the id it was built with and must come back as the same
        // activity type.
        var resultCode = Assert.IsType<WorkflowScriptActivity>(result.Activities.Single(x => x.Id == code.Id));
        Assert.Equal("Get status", resultCode.Name);
        Assert.Equal("Reads the status", resultCode.Description);
        Assert.Equal(code.Process, resultCode.Process);
        var resultScript = Assert.IsType<InlineScriptActivity>(result.Activities.Single(x => x.Id == script.Id));
        Assert.Equal("Restart", resultScript.Name);
        Assert.Equal(script.ScriptBlock, resultScript.ScriptBlock);
        Assert.Equal("Done", Assert.IsType<JunctionActivity>(result.Activities.Single(x => x.Id == junction.Id)).Name);
    }

    private static void AssertParameters(IGraphicalRunbook result)
    {
        // Collection checks the order and that there are exactly two parameters.
        Assert.Collection(result.Parameters,
            name =>
            {
                Assert.Equal("Name", name.Name);
                Assert.Equal("Service name", name.Description);
                Assert.Equal(typeof(string).FullName, name.TypeName);
                Assert.True(name.IsRequired);
            },
            retries =>
            {
                Assert.Equal("Retries", retries.Name);
                Assert.Equal(typeof(int).FullName, retries.TypeName);
                // Convert.ToInt32 accepts whatever numeric type the default comes back as.
                Assert.Equal(3, Convert.ToInt32(retries.DefaultValue));
                Assert.False(retries.IsRequired);
            });
    }
}
