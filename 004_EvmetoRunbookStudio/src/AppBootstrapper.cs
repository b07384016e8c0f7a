/*
 * Starts the WPF application: it builds the ReactiveUI app, creates the core services and
 * registers each one with Splat's locator as a constant, then shows a splash screen and runs the
 * slower service initialisation off the startup path. DoStartupAsync initialises services in
 * dependency order, because later constructors read fields set by earlier steps. When startup
 * succeeds, OnStartupComplete runs on the main thread to show the shell, check the licence,
 * restore the saved automation account and open the first document. Disposables collected in
 * _cleanUp are released together in Dispose.
 */
using System.Linq.Expressions;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using Evmeto.RunbookStudio.ViewModels;
using Microsoft.EntityFrameworkCore;
using NLog;
using ReactiveUI;
using ReactiveUI.Builder;
using Splat;
using Splat.NLog;
using Splat.Builder;
using SQLitePCL;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Evmeto.RunbookStudio
{
    public sealed partial class AppBootstrapper : IDisposable
    {
        /// <summary>
        /// The two serial disposables and the cleanup list are created here so that Bootstrap and
        /// Dispose can rely on them. A null application fails the EnsureThat check.
        /// </summary>
        public AppBootstrapper(Application application)
        {
            _accountSelector = new SerialDisposable();
            _cleanUp = new CompositeDisposable();
            _subscriptionSelector = new SerialDisposable();
            Application = Ensure.Any.IsNotNull(application);
        }

        public Application Application { get; }

        /// <summary>
        /// Azure is disconnected first because the Azure service is itself in _cleanUp and would
        /// already be disposed if this order were reversed. The null-conditional covers disposal
        /// before InitializeAzureServices has run.
        /// </summary>
        public void Dispose()
        {
            _azureService?.DisconnectFromAzure();
            _cleanUp.Dispose();
        }

        /// <summary>
        /// Only the services that the splash screen and the later startup steps need are built
        /// synchronously here. Startup then continues asynchronously, so this method returns before
        /// the shell exists.
        /// </summary>
        public void Bootstrap(string[] args)
        {
            // The product version comes from the assembly file's version resource and is used only
            // in this log line.
            var version = GetProductVersion();
            Logger.Info($"Staring Runbook Studio ({version})");

            _appInstance = RxAppBuilder.CreateReactiveUIBuilder()
                .WithWpf()
                .WithConverter(new NullableBoolToBoolTypeConverter())
                .WithViewsFromAssembly(Assembly.GetExecutingAssembly())
                .BuildApp();

            // Register Splat loggers before creating first view model
            Locator.CurrentMutable.UseNLogWithWrappingFullLogger();

            // Creation of this type manages resource identity (and de-duplicates objects)
            _resourceRegistry = new AzureResourceRegistry().DisposeWith(_cleanUp);
            RegisterConstant(_resourceRegistry, typeof(IAzureResourceRegistry));

            // Initialises the SQLitePCL native provider. This has to happen before any of the
            // SQLite-backed database contexts created below open a connection.
            Batteries_V2.Init();

            // Retrieve the database encryption key and connect to the database - this is fairly fast,
            // so do it before showing UI elements.
            _databaseEncryptionKeyProvider = new DatabaseEncryptionKeyProvider();
            RegisterConstant(_databaseEncryptionKeyProvider, typeof(DatabaseEncryptionKeyProvider));

            _mainDbContextFactory = new MainDbContextFactory();
            RegisterConstant(_mainDbContextFactory, typeof(MainDbContextFactory));

            _automationDbContextFactory = new AutomationDbContextFactory();
            RegisterConstant(_automationDbContextFactory, typeof(AutomationDbContextFactory));

            _userOptions = new UserOptions();
            RegisterConstant(_userOptions, typeof(IUserOptions));

            _windowManager = new WindowManager();
            RegisterConstant(_windowManager, typeof(IWindowManager));

            _fileService = new FileService().DisposeWith(_cleanUp);
            RegisterConstant(_fileService, typeof(IFileService));

            // The message service and the view model factory both receive the built app's Current
            // instance, so they must be created after BuildApp.
            _messageService = new MessageService(_appInstance.Current);
            RegisterConstant(_messageService, typeof(IMessageService));

            _viewModelFactory = new ViewModelFactory(_appInstance.Current);
            RegisterConstant(_viewModelFactory, typeof(IViewModelFactory));

            _dialogService = new DialogService(_windowManager, _viewModelFactory);
            RegisterConstant(_dialogService, typeof(IDialogService));

            // The tenant service takes both database context factories, so it has to come after
            // them. Its asynchronous initialisation is deferred to InitTenantService.
            _tenantsService = new TenantService(_fileService, _messageService, _mainDbContextFactory, _automationDbContextFactory).DisposeWith(_cleanUp);
            RegisterConstant(_tenantsService, typeof(ITenantService));

            // The splash screen is shown before the long-running steps because
            // UpdateSplashScreenStatus writes to _splashScreen without a null check.
            ShowSplashScreen();

            // With no command-line arguments this is null, and OpenInitialDocument then creates a
            // new PowerShell runbook instead of opening a file.
            string initialDocument = args.FirstOrDefault();

            // Catch sits after ObserveOn, so a startup exception reaches OnStartupFailed, which
            // returns false. Where drops that false, so OnStartupComplete runs only when
            // DoStartupAsync returns true.
            Observable.FromAsync(DoStartupAsync)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Catch<bool, Exception>(OnStartupFailed)
                .Where(x => x)
                .Subscribe(_ => OnStartupComplete(initialDocument));
        }

        /// <summary>
        /// Lets callers request a document at any time. Before startup finishes, only the last
        /// requested path is kept; each call overwrites the previous pending path.
        /// OnStartupComplete opens it once the shell is ready.
        /// </summary>
        public void OpenDocumentWhenReady(string filePath)
        {
            if (_isReady)
            {
                OpenInitialDocument(filePath);
            }
            else
            {
                _pendingDocumentPath = filePath;
            }
        }

        /// <summary>
        /// An empty or null path produces a new PowerShell runbook. Only RunbookStudioException is
        /// turned into an error dialog; other exceptions propagate to the caller.
        /// </summary>
        public void OpenInitialDocument(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    _documentManager.NewRunbook(AutomationRunbookType.PowerShell);
                }
                else
                {
                    _documentManager.OpenRunbook(filePath);
                }
            }
            catch (RunbookStudioException ex)
            {
                _dialogService.ShowError(ex);
            }
        }

        /// <summary>
        /// A null licence status counts as invalid. After the dialog call returns, the status is
        /// read again, and the app shuts down unless it is now exactly true, which lets the dialog
        /// supply a licence.
        /// </summary>
        private void CheckForValidLicense()
        {
            if (_licenseService.AppLicenseStatus?.IsValid ?? false)
            {
                return;
            }

            _dialogService.ShowLicenseInformationDialog();
            if (_licenseService.AppLicenseStatus?.IsValid != true)
            {
                Application.Shutdown();
            }
        }

        /// <summary>
        /// The order is required. Discovery and Azure must exist before licensing, which reads
        /// _discoveryService.Modules and _azureService. Licensing must exist before the automation
        /// services, which take _licenseService. The team service must exist before the document
        /// manager. Every step reads tenant state set up first.
        /// </summary>
        private async Task<bool> DoStartupAsync()
        {
            await InitTenantService();
            await InitializeDiscoveryService();
            await InitializeVersionControlService();
            await InitializeAzureServices();
            await InitializeLicensingService();
            InitializeAutomationServices();
            InitializeDocumentManager();

            return true;
        }

        private static string GetProductVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(typeof(AppBootstrapper).Assembly.Location);
            return versionInfo.ProductVersion;
        }

        /// <summary>
        /// Restores the automation account saved in user options. It returns silently when there is
        /// no saved resource ID, or when the account or its subscription is not in the local
        /// database.
        /// </summary>
        private void InitializeActiveAutomationAccount()
        {
            using var dbContext = _automationDbContextFactory.CreateDbContext();
            string resourceId = _userOptions.ActiveAutomationAccount;

            if (string.IsNullOrEmpty(resourceId))
            {
                return;
            }

            // AsNoTracking returns entities detached from the context, so they stay usable after
            // the using-declared context is disposed when this method returns.
            var account = dbContext.Accounts.AsNoTracking()
                .FirstOrDefault(a => a.ResourceId == resourceId);

            if (account == null)
            {
                return;
            }

            var subscription = dbContext.Subscriptions.AsNoTracking()
                .FirstOrDefault(s => s.Id == account.SubscriptionId);

            if (subscription == null)
            {
                return;
            }

            // Watch with Take(1) waits for the first notification for that resource ID from the
            // Azure service's subscription collection, then sets the active subscription once on
            // the main thread. Assigning to the SerialDisposable disposes any earlier watch.
            _subscriptionSelector.Disposable = _azureService.Subscriptions.Watch(subscription.ResourceId)
                .Take(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => _azureService.ActiveSubscription = subscription);

            // The account is selected the same way, independently of the subscription watch, so
            // each becomes active as soon as its own resource is reported.
            _accountSelector.Disposable = _azureService.AutomationAccounts.Watch(account.ResourceId)
                .Take(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => _azureService.ActiveAutomationAccount = account);

        }

        /// <summary>
        /// All automation resource services share the automation database context factory and the
        /// Azure service. Every service except the account service also shares the resource
        /// registry, and the account and connection services also depend on licensing.
        /// </summary>
        private void InitializeAutomationServices()
        {
            var accountService = new AutomationAccountService(
                _automationDbContextFactory,
                _azureService,
                _licenseService
            );

            RegisterConstant(accountService, typeof(IAutomationAccountService));

            var certificateService = new AutomationCertificateService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(certificateService, typeof(IAutomationCertificateService));

            var connectionService = new AutomationConnectionService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService,
                _discoveryService,
                _licenseService);

            RegisterConstant(connectionService, typeof(IAutomationConnectionService));

            var credentialService = new AutomationCredentialService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(credentialService, typeof(IAutomationCredentialService));

            var jobScheduleService = new AutomationJobScheduleService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(jobScheduleService, typeof(IAutomationJobScheduleService));

            var runbookService = new AutomationRunbookService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(runbookService, typeof(IAutomationRunbookService));

            var scheduleService = new AutomationScheduleService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(scheduleService, typeof(IAutomationScheduleService));

            var variableService = new AutomationVariableService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(variableService, typeof(IAutomationVariableService));

            var webhookService = new AutomationWebhookService(
                _automationDbContextFactory,
                _resourceRegistry,
                _azureService);

            RegisterConstant(webhookService, typeof(IAutomationWebhookService));
        }

        private async Task InitializeAzureServices()
        {
            UpdateSplashScreenStatus("Loading Azure Resources...");

            // The Azure service is constructed here with its own context factory instance rather
            // than the _automationDbContextFactory field.
            var automationDbContextFactory = new AutomationDbContextFactory();

            _azureService = new AzureService(automationDbContextFactory, _resourceRegistry, _messageService, _tenantsService, _userOptions)
                .DisposeWith(_cleanUp);

            // Registration happens only after InitializeAsync completes. If initialisation throws,
            // the service is never registered and startup goes to OnStartupFailed.
            await _azureService.InitializeAsync();

            RegisterConstant(_azureService, typeof(IAzureService));
        }

        private async Task InitializeDiscoveryService()
        {
            // These checks fail fast if Bootstrap has not yet created the file, message and tenant
            // services that the constructors below need.
            EnsureThat.Ensure.Any.IsNotNull(_fileService);
            EnsureThat.Ensure.Any.IsNotNull(_messageService);
            EnsureThat.Ensure.Any.IsNotNull(_tenantsService);

            // Modules, favourites and smart connections are built first because DiscoveryService
            // composes all three. Each is added to _cleanUp so it is released in Dispose.
            var modulesService = new ModulesService(_fileService)
                .DisposeWith(_cleanUp);

            var favoritesService = new FavoritesService(ApplicationFolders.UserDataFolder, _fileService, modulesService)
                .DisposeWith(_cleanUp);

            var smartConnectionService = new SmartConnectionService(_fileService, modulesService, _tenantsService, _mainDbContextFactory)
                .DisposeWith(_cleanUp);

            _discoveryService = new DiscoveryService(smartConnectionService, favoritesService, _fileService, _messageService, modulesService)
                .DisposeWith(_cleanUp);

            // The serializer is registered here for other consumers. InitializeDocumentManager
            // builds a separate serializer instance of its own.
            var serializer = new RunbookSerializer(_discoveryService, _fileService, _userOptions);
            RegisterConstant(serializer, typeof(IRunbookSerializer));

            RegisterConstant(modulesService, typeof(IModulesService));
            RegisterConstant(favoritesService, typeof(IFavoritesService));
            RegisterConstant(smartConnectionService, typeof(ISmartConnectionService));
            RegisterConstant(_discoveryService, typeof(IDiscoveryService));

            // The services are all registered before this await, so lookups made during discovery
            // initialisation can resolve them.
            await _discoveryService.InitializeAsync();
        }

        private void InitializeDocumentManager()
        {
            UpdateSplashScreenStatus("Initializing document manager ...");

            // A new serializer is created for the document manager instead of one being taken from
            // the locator.
            var serializer = new RunbookSerializer(_discoveryService, _fileService, _userOptions);

            _documentManager = new DocumentManager(
                ApplicationFolders.UserDataFolder,
                _automationDbContextFactory,
                _dialogService,
                _fileService,
                _messageService,
                _teamService,
                serializer,
                _viewModelFactory
            ).DisposeWith(_cleanUp);

            // Initialize runs before registration, so anything resolving IDocumentManager gets an
            // initialised instance.
            _documentManager.Initialize();
            RegisterConstant(_documentManager, typeof(IDocumentManager));
        }

        private async Task InitializeLicensingService()
        {
            UpdateSplashScreenStatus("Validating Licenses...");

            // The licences folder is created before LicenseService receives its path, so
            // validation can work against an existing directory.
            _fileService.CreateDirectory(ApplicationFolders.Licenses);

            _licenseService = new LicenseService(
                ApplicationFolders.Licenses,
                _automationDbContextFactory,
                _azureService,
                _discoveryService.Modules,
                _fileService
            ).DisposeWith(_cleanUp);

            RegisterConstant(_licenseService, typeof(ILicenseService));

            // The application licence is validated before module licences. The result is read
            // later by CheckForValidLicense through AppLicenseStatus.
            await _licenseService.ValidateApplicationLicense();

            await _licenseService.ValidateModuleLicenses();
        }

        /// <summary>
        /// Closes whichever window is currently the application's main window, then shows the shell
        /// through the window manager.
        /// </summary>
        private void InitializeShell()
        {
            _shell = _viewModelFactory.ShellViewModel();
            RegisterConstant(_shell, typeof(IShellViewModel));

            _shell.DisposeWith(_cleanUp);

            Application.Current.MainWindow?.Close();
            _windowManager.ShowWindow(_shell);

            // SizeToContent.Manual stops the window from resizing to fit its content after the
            // initial layout.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.SizeToContent = SizeToContent.Manual;
            }
        }

        private async Task InitializeVersionControlService()
        {
            UpdateSplashScreenStatus("Loading repositories ...");

            _teamService = new TeamService(_fileService, _userOptions, _mainDbContextFactory)
                .DisposeWith(_cleanUp);

            RegisterConstant(_teamService, typeof(ITeamService));

            // A VersionControlException is logged and swallowed, so a repository that cannot be
            // opened does not stop startup. Any other exception still reaches OnStartupFailed.
            try
            {
                await _teamService.InitializeAsync();
            }
            catch (VersionControlException ex)
            {
                Logger.Error($"Failed to open Git repository. {ex.Message}");
            }
        }

        private async Task InitTenantService()
        {
            // The tenant saved in user options is passed on as is. Whatever value it holds is
            // handled inside TenantService.InitializeAsync.
            string tenantName = _userOptions.ActiveTenant;
            await _tenantsService.InitializeAsync(tenantName);
        }

        /// <summary>
        /// Runs on the main thread. The shell is shown before the licence check, so an invalid
        /// licence can shut down the application after the shell appears.
        /// </summary>
        private void OnStartupComplete(string initialDocument)
        {
            UpdateSplashScreenStatus("Initializing Shell...");

            InitializeShell();
            CheckForValidLicense();

            InitializeActiveAutomationAccount();

            OpenInitialDocument(initialDocument);
            // _isReady is set only after the initial document is opened. OpenDocumentWhenReady
            // calls made before this point are deferred rather than acting on a document manager
            // that is still starting.
            _isReady = true;

            // Opens the one path stored by OpenDocumentWhenReady during startup, then clears it so
            // it is not opened again.
            if (_pendingDocumentPath is not null)
            {
                OpenInitialDocument(_pendingDocumentPath);
                _pendingDocumentPath = null;
            }
        }

        /// <summary>
        /// Shows only the exception message and requests shutdown. Returning false lets the Where
        /// filter in Bootstrap end the pipeline without calling OnStartupComplete.
        /// </summary>
        private IObservable<bool> OnStartupFailed(Exception exception)
        {
            _messageService.ShowError(exception.Message);
            Application.Shutdown();

            return Observable.Return(false);
        }

        /// <summary>
        /// Wraps Splat's constant registration so that each service instance is resolvable by the
        /// given interface or concrete type.
        /// </summary>
        private static void RegisterConstant(object value, Type serviceType)
        {
            Locator.CurrentMutable.RegisterConstant(value, serviceType);
        }

        private void ShowSplashScreen()
        {
            _splashScreen = new SplashScreenViewModel(_messageService);
            _windowManager.ShowWindow(_splashScreen);
        }

        /// <summary>
        /// Must not be called before ShowSplashScreen, because _splashScreen is assigned there.
        /// </summary>
        private void UpdateSplashScreenStatus(string message)
        {
            _splashScreen.Status = message;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the current watch that selects the active automation account; a new assignment
        /// disposes the previous watch.
        /// </summary>
        private readonly SerialDisposable _accountSelector;
        /// <summary>
        /// Collects every disposable this class owns, so Dispose can release them in one call.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;
        /// <summary>
        /// Holds the current watch that selects the active subscription, in the same way as
        /// _accountSelector.
        /// </summary>
        private readonly SerialDisposable _subscriptionSelector;

        private DatabaseEncryptionKeyProvider _databaseEncryptionKeyProvider;
        private DiscoveryService _discoveryService;
        private DocumentManager _documentManager;
        private MessageService _messageService;
        private LicenseService _licenseService;
        private DialogService _dialogService;
        private AzureService _azureService;
        private FileService _fileService;
        private IShellViewModel _shell;
        private SplashScreenViewModel _splashScreen;
        private TeamService _teamService;
        private TenantService _tenantsService;
        private UserOptions _userOptions;
        private ViewModelFactory _viewModelFactory;
        private WindowManager _windowManager;
        private IAppInstance _appInstance;
        private AzureResourceRegistry _resourceRegistry;
        private MainDbContextFactory _mainDbContextFactory;
        private AutomationDbContextFactory _automationDbContextFactory;

        /// <summary>
        /// Becomes true at the end of OnStartupComplete. Until then, document requests are stored
        /// in _pendingDocumentPath.
        /// </summary>
        private bool _isReady;
        private string _pendingDocumentPath;
    }
}
