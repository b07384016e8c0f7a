using System.IO;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.VersionControl.Core;
using Evmeto.RunbookStudio.Tests.Documents;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Toolbox;

/// <summary>
/// The toolbox's FAVORITES group with the program's discovery, favourites and document services,
/// wired as the bootstrapper wires them. The toolbox panel itself can't be built here (its glyph
/// needs Windows' native side), and the module list comes from the Discovery program over a
/// Windows pipe, which can't run here either.
/// </summary>
public class ToolboxTests
{
    [Fact]
    public async Task Favourites_AreAddedRemovedAndSaved_AndTheSearchFiltersThem()
    {
        var (favourites, factory, favouritesFile) = Create();
        var module = new PowerShellModule("Microsoft.PowerShell.Management");

        foreach (var command in new[] { "Restart-Service", "Get-Service", "Get-Process" })
        {
            await factory.PowerShellCommandViewModel(module, command).AddToFavorites.Execute();
        }

        var getService = Assert.IsType<FavoriteActivityViewModel>(favourites.Children.Single(x => x.Name == "Get-Service"));
        getService.RemoveFromFavorites.Execute(null);

        Assert.Equal(new[] { "Get-Process", "Restart-Service" }, favourites.Children.Select(x => x.Name).Order());
        var saved = File.ReadAllText(favouritesFile).DeserializeObject<List<FavoriteActivity>>()!;
        Assert.Equal(new[] { "Get-Process", "Restart-Service" }, saved.Select(x => x.CommandName).Order());
        Assert.All(saved, x => Assert.Equal(module.Name, x.ModuleName));

        // What the toolbox's search passes on to each of its groups.
        favourites.Search("restart", TextSearchOptions.None);

        Assert.Equal("Restart-Service", Assert.Single(favourites.Children).Name);

        // A whole word from either side of a pattern's |, and a pattern typed halfway, which
        // matches nothing.
        favourites.Search("Process|Start", TextSearchOptions.UseRegex | TextSearchOptions.MatchWholeWord);
        Assert.Equal("Get-Process", Assert.Single(favourites.Children).Name);
        favourites.Search("Restart-(", TextSearchOptions.UseRegex);
        Assert.Empty(favourites.Children);
    }

    [Fact]
    public async Task CommandActivityFavourite_DroppedOnARunbook_IsACommandActivity()
    {
        // A smart module whose manifest makes Get-Widget one of its command activities.
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "Contoso-Automation.json"), """{ "DiscoveryAssembly": "Contoso.dll", "CommandActivities": [ "Get-Widget" ] }""");
        var module = new PowerShellModule("Contoso") { Path = Path.Combine(folder, "Contoso.psd1"), Commands = ["Get-Widget"] };
        var studio = Studio.Start(DiscoveryProgram.Listing(module));
        await studio.Discovery.Modules.RefreshAsync();
        studio.Documents.NewRunbook(AutomationRunbookType.GraphPowerShell);
        var runbook = Assert.IsType<GraphicalRunbookViewModel>(studio.Documents.Documents.Items.Single());
        studio.Documents.ActiveDocument = runbook;
        var favourite = Locator.Current.GetService<IViewModelFactory>()!.FavoriteActivityViewModel(new FavoriteActivity("Contoso", "Get-Widget"));

        // What the toolbox does when the favourite is dropped on the diagram.
        await favourite.AddToRunbook.Execute(new Point(200, 100));

        Assert.IsType<CommandActivity>(Assert.Single(runbook.Runbook.Activities));
    }

    /// <summary>
    /// The program's file service, but with the Discovery program's answer to list-modules given
    /// here: the program talks over a pipe that only Windows has.
    /// </summary>
    public class DiscoveryProgram : DispatchProxy
    {
        private readonly IFileService _files = new FileService();
        private string _modules = string.Empty;

        public static IFileService Listing(params PowerShellModule[] modules)
        {
            var proxy = Create<IFileService, DiscoveryProgram>();
            ((DiscoveryProgram)(object)proxy)._modules = modules.SerializeObject();
            return proxy;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == nameof(IFileService.InvokeDiscovery) && "list-modules".Equals(args![0]) ? _modules : method.Invoke(_files, args);
    }

    /// <summary>
    /// The services behind the toolbox, built and registered as the bootstrapper does, and the
    /// favourites group as the toolbox makes it.
    /// </summary>
    private static (FavoriteActivitiesViewModel, ViewModelFactory, string) Create()
    {
        AppData.Use();
        var fileService = new FileService();
        var messageService = new MessageService(Locator.Current);
        var userOptions = new UserOptions();
        var main = new MainDbContextFactory();
        var tenants = new TenantService(fileService, messageService, main, new AutomationDbContextFactory());
        var modules = new ModulesService(fileService);
        var favourites = new FavoritesService(ApplicationFolders.UserDataFolder, fileService, modules);
        File.Delete(favourites.FilePath);
        var connections = new SmartConnectionService(fileService, modules, tenants, main);
        var discovery = new DiscoveryService(connections, favourites, fileService, messageService, modules);
        var factory = new ViewModelFactory(Locator.Current);
        var documents = new DocumentManager(ApplicationFolders.UserDataFolder, new AutomationDbContextFactory(), new DialogService(new WindowManager(), factory),
            fileService, messageService, new TeamService(fileService, userOptions, main), new RunbookSerializer(discovery, fileService, userOptions), factory);

        Locator.CurrentMutable.RegisterConstant<IMessageService>(messageService);
        Locator.CurrentMutable.RegisterConstant<IDiscoveryService>(discovery);
        Locator.CurrentMutable.RegisterConstant<IDocumentManager>(documents);
        return (new FavoriteActivitiesViewModel(discovery.Favorites, messageService, factory), factory, favourites.FilePath);
    }
}
