/*
 * Runs the Discovery program's commands directly and checks their DiscoveryResponse, which is
 * either Success with serialized Data or Success false with an Error naming what was asked for.
 * Gateway tests load DateGateway from this test assembly by its location and full name, so design
 * and finalize go through the same loading a smart module's discovery class would. Tests that
 * point PSModulePath at a temporary folder restore the saved value and delete the folder in
 * finally, because the variable is shared by the whole process. DiscoveryInProcess stands in for
 * the file service, so the program's DiscoveryService reaches the commands without a pipe.
 */
using System.IO;
using System.Reflection;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Discovery;
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Discovery;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Discovery;

/// <summary>
/// The Discovery program's commands, run on the PowerShell SDK as its message loop runs them.
/// One class, so that the PSModulePath changes below never overlap another PowerShell test.
/// </summary>
public class DiscoveryCommandTests
{
    /// <summary>
    /// Auto type-name handling lets Newtonsoft read the $type entries in the finalized activity, so
    /// its data sources come back as their concrete classes, which the IsType check on Format
    /// relies on.
    /// </summary>
    private static readonly JsonSerializerSettings TypedSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
    };

    [Fact]
    public void ListModules_GivesTheAssetModuleAndTheInstalledModules()
    {
        var response = new GetModulesCommand().Run();

        Assert.True(response.Success, response.Error);
        var modules = PowerShellModuleSerializer.DeserializeObjects(response.Data).ToList();
        // The asset cmdlets module is expected first, ahead of the installed modules.
        var assets = modules.First();
        Assert.Equal("Orchestrator.AssetManagement.Cmdlets", assets.Name);
        Assert.Contains("Get-AutomationVariable", assets.Commands);
        Assert.Contains(modules, x => x.Name == "Microsoft.PowerShell.Utility");
    }

    [Fact]
    public void GetCommand_DescribesGetDateWithItsParameterSets()
    {
        var response = new GetCommandCommand(new DiscoveryCache())
        {
            ModuleName = "Microsoft.PowerShell.Utility",
            CommandName = "Get-Date",
        }.Run();

        Assert.True(response.Success, response.Error);
        var command = PowerShellCommandSerializer.Deserialize(response.Data);
        Assert.Equal("Get-Date", command.Name);
        Assert.Contains(command.ParameterSets, x => x.Name == "DateAndFormat");
        // Get-Date must report exactly one default parameter set.
        Assert.Single(command.ParameterSets, x => x.IsDefault);
    }

    [Fact]
    public void GetCommand_UnknownCmdletIsAnErrorResponse()
    {
        var response = new GetCommandCommand(new DiscoveryCache())
        {
            ModuleName = "Microsoft.PowerShell.Utility",
            CommandName = "Get-NoSuchThing",
        }.Run();

        // An unknown cmdlet comes back as a failed response rather than an exception, with the
        // cmdlet's name in its message.
        Assert.False(response.Success);
        Assert.Contains("Get-NoSuchThing", response.Error);
    }

    [Fact]
    public void Design_GatewayDeclaresParametersFiltersAndOutputs()
    {
        var response = new DesignActivityCommand(new DiscoveryCache())
        {
            ModulePath = typeof(DateGateway).Assembly.Location,
            DiscoveryClassName = typeof(DateGateway).FullName,
            ActivityName = "Get-Date",
            Configuration = new Dictionary<string, string> { ["Server"] = "srv01" },
        }.Run();

        Assert.True(response.Success, response.Error);
        var design = JsonConvert.DeserializeObject<SmartDesign>(response.Data)!;
        // The discovery added as Server in DateGateway takes its default from the configuration
        // entry of the same name and is marked cascading.
        var server = design.Parameters.Single(x => x.Id == "Server");
        Assert.Equal("srv01", server.DefaultValue);
        Assert.True(server.IsCascading);
        var filter = design.Filters.Single();
        // The gateway's FilterOperator.EqualTo | Contains arrives as the matching Relations flags,
        // and with options "a" and "b" given after the int data type the filter is expected to
        // report string.
        Assert.Equal(Relations.EqualTo | Relations.Contains, filter.Relations);
        Assert.Equal(typeof(string).FullName, filter.TypeName);
        Assert.Equal(typeof(DateTime).FullName, design.Outputs.Single().TypeName);
    }

    [Fact]
    public void Design_UnknownGatewayClassIsAnErrorResponse()
    {
        var response = new DesignActivityCommand(new DiscoveryCache())
        {
            ModulePath = typeof(DateGateway).Assembly.Location,
            DiscoveryClassName = "No.Such.Gateway",
            ActivityName = "Get-Date",
        }.Run();

        // When the class cannot be found, the error names the activity being designed rather than
        // the class.
        Assert.False(response.Success);
        Assert.Contains("Get-Date", response.Error);
    }

    [Fact]
    public void Finalize_GatewayTurnsTheSmartActivityIntoGetDate()
    {
        var activity = new SmartActivity(new SmartActivityType("Microsoft.PowerShell.Utility", "Get-Date"));
        // Pattern is the gateway's own parameter; FinalizeActivity maps Get-Date's Format onto it.
        activity.Parameters["Pattern"] = new ConstantValueDataSource("yyyy", "System.String");

        var response = new FinalizeActivityCommand(new DiscoveryCache())
        {
            ModulePath = typeof(DateGateway).Assembly.Location,
            DiscoveryClassName = typeof(DateGateway).FullName,
            ActivityDefinition = activity,
            Configuration = new Dictionary<string, string>(),
        }.Run();

        Assert.True(response.Success, response.Error);
        var command = JsonConvert.DeserializeObject<CommandActivity>(response.Data, TypedSettings)!;
        // The parameter set comes from UseParameterSet, Format carries Pattern's constant, and
        // Date, which nothing set, stays out of the parameters.
        Assert.Equal("DateAndFormat", command.ParameterSet);
        var format = Assert.IsType<ConstantValueDataSource>(command.Parameters["Format"]);
        Assert.Equal("yyyy", format.Value);
        Assert.False(command.Parameters.ContainsKey("Date"));
    }

    [Fact]
    public void GetTypeInfo_FindsATypeInAModuleFolderOnThePathList()
    {
        // Copies the Newtonsoft.Json assembly into a fresh folder, giving the lookup an assembly
        // file to find in a folder on the module path.
        var moduleFolder = Directory.CreateTempSubdirectory().FullName;
        var assembly = typeof(JsonConvert).Assembly.Location;
        File.Copy(assembly, Path.Combine(moduleFolder, Path.GetFileName(assembly)));
        var saved = Environment.GetEnvironmentVariable("PSModulePath");
        try
        {
            // A missing folder comes first on the list, so the lookup has to pass over it to reach
            // the copy.
            Environment.SetEnvironmentVariable("PSModulePath", "/no/such/folder" + Path.PathSeparator + moduleFolder);

            var response = new GetTypeInformationCommand("Newtonsoft.Json.Linq.JProperty", new DiscoveryCache()).Run();

            Assert.True(response.Success, response.Error);
            var info = JsonConvert.DeserializeObject<BasicTypeInfo>(response.Data)!;
            Assert.Equal("JProperty", info.Name);
            Assert.Contains(info.Properties, x => x.Name == "Value");
        }
        finally
        {
            Environment.SetEnvironmentVariable("PSModulePath", saved);
            Directory.Delete(moduleFolder, true);
        }
    }

    [Fact]
    public void GetTypeInfo_ANativeLibraryInAModuleFolder_IsSkipped()
    {
        var moduleFolder = Directory.CreateTempSubdirectory().FullName;
        // A .dll file holding only a few bytes stands in the module folder; the lookup must pass
        // over it and still answer.
        File.WriteAllBytes(Path.Combine(moduleFolder, "Contoso.Widgets.Native.dll"), [0x7F, 0x45, 0x4C, 0x46, 2, 1, 1, 0]);
        var saved = Environment.GetEnvironmentVariable("PSModulePath");
        try
        {
            Environment.SetEnvironmentVariable("PSModulePath", moduleFolder);

            var response = new GetTypeInformationCommand("Contoso.Widgets.Gadget", new DiscoveryCache()).Run();

            Assert.True(response.Success, response.Error);
            var info = JsonConvert.DeserializeObject<BasicTypeInfo>(response.Data)!;
            // No assembly defines the type, yet the response succeeds with the name taken from the
            // requested string.
            Assert.Equal("Gadget", info.Name);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PSModulePath", saved);
            Directory.Delete(moduleFolder, true);
        }
    }

    [Fact]
    public void GetTypeInfo_UnknownTypeFallsBackToItsShortName()
    {
        // For a name with a backtick suffix, Name keeps it (Gadget`1) while FullName drops it, and
        // no properties are reported.
        var response = new GetTypeInformationCommand("Contoso.Widgets.Gadget`1", new DiscoveryCache()).Run();

        Assert.True(response.Success, response.Error);
        var info = JsonConvert.DeserializeObject<BasicTypeInfo>(response.Data)!;
        Assert.Equal("Gadget`1", info.Name);
        Assert.Equal("Contoso.Widgets.Gadget", info.FullName);
        Assert.Empty(info.Properties);
    }

    /// <summary>
    /// The program's discovery service designing a smart activity of a module on the path list
    /// whose gateway is DateGateway. After the first design the activity holds a value for the
    /// cascading "Server", which the connection has a field of the same name for.
    /// </summary>
    [Fact]
    public async Task DiscoveryService_RedesignWithAParameterNamedLikeAConnectionField_GoesThrough()
    {
        AppData.Use();
        var moduleFolder = Directory.CreateTempSubdirectory().FullName;
        // Builds a module named Gadgets whose manifest exports Get-Gadget, and whose
        // -Automation.json points its discovery at DateGateway in this assembly.
        var module = Directory.CreateDirectory(Path.Combine(moduleFolder, "Gadgets")).FullName;
        File.WriteAllText(Path.Combine(module, "Gadgets.psd1"), "@{ ModuleVersion = '1.0'; FunctionsToExport = 'Get-Gadget' }");
        File.WriteAllText(Path.Combine(module, "Gadgets-Automation.json"), JsonConvert.SerializeObject(new DiscoveryInfo { DiscoveryAssembly = typeof(DateGateway).Assembly.Location, DiscoveryClass = typeof(DateGateway).FullName }));
        var saved = Environment.GetEnvironmentVariable("PSModulePath");
        try
        {
            Environment.SetEnvironmentVariable("PSModulePath", moduleFolder);
            // The proxy answers IFileService calls, running discovery requests in this process and
            // passing every other call to a real FileService.
            var files = DispatchProxy.Create<IFileService, DiscoveryInProcess>();
            var main = new MainDbContextFactory();
            var messages = new MessageService(Locator.Current);
            var tenants = new TenantService(files, messages, main, new AutomationDbContextFactory());
            var modules = new ModulesService(files);
            var connections = new SmartConnectionService(files, modules, tenants, main);
            var discovery = new DiscoveryService(connections, new FavoritesService(ApplicationFolders.UserDataFolder, files, modules), files, messages, modules);
            // Refreshing reads the module list through the proxy, so the Gadgets module is known
            // before the connection and the design refer to it.
            await modules.RefreshAsync();
            tenants.AddOrUpdate(new Tenant("Contoso") { TenantId = Guid.NewGuid() });
            // The connection's Server value is the one expected as the parameter's default in both
            // designs.
            connections.AddOrUpdate(new SmartConnection { Name = "Gadgets", Module = "Gadgets", TenantName = "Contoso", Values = { ["Server"] = "srv01" } });
            var activity = new SmartActivity(new SmartActivityType("Gadgets", "Get-Gadget")) { ConnectionId = "Gadgets" };

            // The first design names no changed parameter; the second names Server after its value
            // was copied into SmartValues, so the activity holds a value under the same key as the
            // connection field.
            var first = discovery.DesignSmartActivity(activity, string.Empty);
            activity.SmartValues["Server"] = first.Parameters.Single(x => x.Id == "Server").DefaultValue?.ToString()!;
            var second = discovery.DesignSmartActivity(activity, "Server");

            Assert.Equal("srv01", second.Parameters.Single(x => x.Id == "Server").DefaultValue);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PSModulePath", saved);
            Directory.Delete(moduleFolder, true);
        }
    }

    [Fact]
    public void UnknownCommandName_GivesAnErrorResponse()
    {
        // DispatchCommand is non-public and static, so it is reached through reflection with a
        // null target.
        var dispatch = typeof(Program).GetMethod("DispatchCommand", BindingFlags.NonPublic | BindingFlags.Static)!;

        var response = (DiscoveryResponse)dispatch.Invoke(null, [new DiscoveryRequest("no-such-command"), new DiscoveryCache()])!;

        Assert.False(response.Success);
        // The error text is compared in full, including the requested command name.
        Assert.Equal("Unknown command: no-such-command", response.Error);
    }
}

/// <summary>
/// A smart module's discovery class, loaded by the Discovery program from this assembly.
/// </summary>
public class DateGateway : IDiscoveryGateway
{
    /// <summary>
    /// Declares one cascading discovery, a plain parameter, a filter and a DateTime output, which
    /// the design tests read back from the SmartDesign.
    /// </summary>
    public void DesignActivity(IDesignContext context)
    {
        context.AddDiscovery("Server");
        context.AddParameter("Pattern").WithDisplayName("Pattern");
        context.AddFilter("Kind").WithDataType(typeof(int)).WithOptions("a", "b").WithOperators(FilterOperator.EqualTo | FilterOperator.Contains);
        context.AddOutput("Now").WithDataType(typeof(DateTime));
    }

    public void FinalizeActivity(IFinalizeContext context)
    {
        // Chooses Get-Date's DateAndFormat set and feeds its Format parameter from the activity's
        // Pattern value.
        context.UseParameterSet("DateAndFormat").SetParameter("Format").ToParameter("Pattern");
    }
}

/// <summary>
/// The program's file service with the Discovery program's commands run in this process, as its
/// message loop runs them: the message-mode pipe between the two programs needs Windows.
/// </summary>
public class DiscoveryInProcess : DispatchProxy
{
    /// <summary>
    /// Resolved once for all instances; it is the same dispatcher the unknown-command test calls.
    /// </summary>
    private static readonly MethodInfo Dispatch = typeof(Program).GetMethod("DispatchCommand", BindingFlags.NonPublic | BindingFlags.Static)!;
    private readonly FileService _files = new();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Only InvokeDiscovery is redirected; every other IFileService method is forwarded
        // unchanged to the real FileService.
        if (method!.Name != nameof(IFileService.InvokeDiscovery))
        {
            return method.Invoke(_files, args);
        }

        // The first argument is the command name and the second the request data, with null sent
        // as an empty string.
        var request = new DiscoveryRequest((string)args![0]!) { RequestData = (string?)args[1] ?? string.Empty };
        // Each call builds a new DiscoveryCache instance for its dispatch.
        var response = (DiscoveryResponse)Dispatch.Invoke(null, [request, new DiscoveryCache()])!;
        // A failed response becomes a DiscoveryException carrying its error, the way callers of
        // the real file service see a failure; success returns the data string.
        return response.Success ? response.Data : throw new DiscoveryException(response.Error);
    }
}
