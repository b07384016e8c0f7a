using System.Reactive.Concurrency;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Tests.Documents;

/// <summary>
/// The program's services created and registered in Splat as AppBootstrapper does, without the
/// splash screen, the shell window and the startup steps that ask the Discovery program or Azure.
/// </summary>
internal sealed class Studio
{
    private Studio(DocumentManager documents, DiscoveryService discovery, RunbookSerializer serializer)
    {
        Documents = documents;
        Discovery = discovery;
        Serializer = serializer;
    }

    public DocumentManager Documents { get; }

    public DiscoveryService Discovery { get; }

    public RunbookSerializer Serializer { get; }

    /// <summary>
    /// The module list comes from the Discovery program, which can't run here; a test that needs
    /// modules passes a file service that answers for it.
    /// </summary>
    public static Studio Start(IFileService? discoveryProgram = null)
    {
        AppData.Use();
        var registry = Locator.Current.GetService<IAzureResourceRegistry>()!;
        var mainDb = Register(new MainDbContextFactory());
        var automationDb = Register(new AutomationDbContextFactory());
        var userOptions = Register<IUserOptions>(new UserOptions());
        var windowManager = Register<IWindowManager>(new WindowManager());
        var fileService = Register<IFileService>(new FileService());
        var messageService = Register<IMessageService>(new MessageService(Locator.Current));
        var viewModelFactory = Register<IViewModelFactory>(new ViewModelFactory(Locator.Current));
        var dialogService = Register<IDialogService>(new DialogService(windowManager, viewModelFactory));
        var tenants = Register<ITenantService>(new TenantService(fileService, messageService, mainDb, automationDb));

        var modules = Register<IModulesService>(new ModulesService(discoveryProgram ?? fileService));
        var favorites = Register<IFavoritesService>(new FavoritesService(ApplicationFolders.UserDataFolder, fileService, modules));
        var connections = Register<ISmartConnectionService>(new SmartConnectionService(fileService, modules, tenants, mainDb));
        var discovery = new DiscoveryService(connections, favorites, fileService, messageService, modules);
        Register<IDiscoveryService>(discovery);
        Register<IRunbookSerializer>(new RunbookSerializer(discovery, fileService, userOptions));

        var team = Register<ITeamService>(new TeamService(fileService, userOptions, mainDb));
        var azure = Register<IAzureService>(new AzureService(new AutomationDbContextFactory(), registry, messageService, tenants, userOptions));
        fileService.CreateDirectory(ApplicationFolders.Licenses);
        Register<ILicenseService>(new LicenseService(ApplicationFolders.Licenses, automationDb, azure, discovery.Modules, fileService));
        Register<IAutomationRunbookService>(new AutomationRunbookService(automationDb, registry, azure));

        // The document manager hands the activation of the newest document to the UI thread, where
        // the document builds its task screen with WPF images, which need Windows. Here its UI
        // work goes to a dispatcher queue that never runs; the documents get the usual scheduler.
        var serializer = new RunbookSerializer(discovery, fileService, userOptions);
        var uiThread = RxApp.MainThreadScheduler;
        RxApp.MainThreadScheduler = new HistoricalScheduler();
        var documents = new DocumentManager(ApplicationFolders.UserDataFolder, automationDb, dialogService, fileService, messageService, team, serializer, viewModelFactory);
        RxApp.MainThreadScheduler = uiThread;
        documents.Initialize();
        Register<IDocumentManager>(documents);
        return new Studio(documents, discovery, serializer);
    }

    private static T Register<T>(T service)
    {
        Locator.CurrentMutable.RegisterConstant(service, typeof(T));
        return service;
    }
}
