/*
 * Keeps the application's view of Azure Automation resources. InitializeAsync copies each stored
 * entity table from the local database into the shared resource registry. From that registry, the
 * service exposes caches of subscriptions and automation accounts, filtered by the active tenant
 * and the active subscription. ConnectToAzure needs an active tenant: it signs in through a broker
 * prompt, swaps ConnectionState from the database-backed disconnected state to a connected one,
 * and starts a repeating background sync. A tenant change selects a subscription, which selects an
 * automation account, and each choice is saved to user options. Entity operations are forwarded to
 * whichever ConnectionState is current, and job, publish and webhook operations throw unless it is
 * connected.
 */
using Azure.Core;
using Azure.Identity;
using Azure.Identity.Broker;
using Azure.ResourceManager;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;
using FluentResults;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Interop;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// A high-level service for interacting with Azure resources.
/// </summary>
public sealed class AzureService : ServiceBase, IAzureService
{
    private const int StarterVersionRunbookMax = 25;

    /// <summary>
    /// Every lookup and load creates its own short-lived context from this factory, so no context
    /// outlives a single method call.
    /// </summary>
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    /// <summary>
    /// Assigning a new subscription to a SerialDisposable disposes the previous one, so only the
    /// most recent pending selection can still fire.
    /// </summary>
    private readonly SerialDisposable _automationAccountSelector = new();
    private readonly SerialDisposable _subscriptionSelector = new();
    /// <summary>
    /// Pushes true once a sign-in succeeds and false on every disconnect; subscribers only see
    /// values raised after they subscribe.
    /// </summary>
    private readonly Subject<bool> _isConnectedObservable = new();
    private readonly SerialDisposable _accountSelector = new();
    /// <summary>
    /// Holds the subscription to the repeating sync loop; replacing it on a new start drops the
    /// previous loop.
    /// </summary>
    private readonly SerialDisposable _synchronizingStream = new();
    private readonly IAzureResourceRegistry _resourceRegistry;
    private readonly ITenantService _tenantService;
    private readonly CompositeDisposable _cleanUp;
    private readonly IUserOptions _userOptions;
    /// <summary>
    /// Shared by the sync loop and StopSynchronizingResources. Cancelling it ends the loop, and a
    /// fresh source is created on every start.
    /// </summary>
    private CancellationTokenSource _cancelAutomationRefresh;
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Initiates a new instance <see cref="AzureService"/>.
    /// </summary>
    /// <param name="dbContextFactory">Database model</param>
    /// <param name="registry">A observable collection subscriptions.</param>
    /// <param name="options">User options</param>
    public AzureService(
        IDbContextFactory<AutomationDbContext> dbContextFactory,
        IAzureResourceRegistry registry,
        IMessageService messageService,
        ITenantService tenantsService,
        IUserOptions options) : base(messageService)
    {
        Ensure.Any.IsNotNull(messageService);
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);
        _tenantService = Ensure.Any.IsNotNull(tenantsService);
        _resourceRegistry = Ensure.Any.IsNotNull(registry);
        _userOptions = Ensure.Any.IsNotNull(options);

        _ = Ensure.Any.IsNotNull(tenantsService, nameof(tenantsService));

        // A new predicate is built each time the active tenant changes. While no tenant is set,
        // the predicate rejects every subscription, so the cache is empty.
        IObservable<Func<Subscription, bool>> subscriptionsFilter =
            this.WhenAnyValue(x => x._tenantService.ActiveTenant)
                .Select(CreateSubscriptionFilter);

        // Same pattern for the active subscription: with none selected, no automation account
        // passes.
        IObservable<Func<AutomationAccount, bool>> automationAccountsFilter =
            this.WhenAnyValue(vm => vm.ActiveSubscription)
                .Select(CreateAutomationAccountFilter);

        // Starts disconnected, so the forwarded operations work against the local database until a
        // sign-in succeeds.
        ConnectionState = new DisconnectedState(_dbContextFactory);
        // Filter with an observable predicate re-evaluates every cached item whenever a new
        // predicate arrives, so the view follows the tenant without manual refreshes.
        Subscriptions = _resourceRegistry
                            .Connect<Subscription>()
                            .Filter(subscriptionsFilter)
                            .AsObservableCache();

        AutomationAccounts = _resourceRegistry
                                .Connect<AutomationAccount>()
                                .Transform(x => x)
                                .Filter(automationAccountsFilter)
                                .AsObservableCache();

        // Skip(1) drops the value WhenAnyValue emits at subscription time, so the handler runs
        // only on real changes. ObserveOn moves the handler to the UI thread because it sets bound
        // properties.
        IDisposable activeTenantChanged = this.WhenAnyValue(x => x._tenantService.ActiveTenant)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnActiveTenantChanged);

        // A subscription change may replace the active automation account; see
        // OnActiveSubscriptionChanged.
        this.WhenAnyValue(x => x.ActiveSubscription)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe((_) => OnActiveSubscriptionChanged());

        // Persists the account choice so it can be restored later.
        this.WhenAnyValue(x => x.ActiveAutomationAccount)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe((_) => OnActiveAutomationAccountChanged());

        // Disposables to clean up when the service is disposed.
        _cleanUp = new CompositeDisposable()
        {
            _subscriptionSelector,
            _accountSelector,
            activeTenantChanged,
            _isConnectedObservable,
            Subscriptions,
            AutomationAccounts
        };
    }

    /// <summary>
    /// The automation account interval to refresh information about automation accounts.
    /// </summary>
    public TimeSpan RefreshInterval => _userOptions.AzureRefreshInterval;

    /// <summary>
    /// Holds either a DisconnectedState or a ConnectedState. Setting it raises change notification,
    /// so bindings see the switch.
    /// </summary>
    public IAzureConnectionState ConnectionState
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// The active automation account.
    /// </summary>
    public AutomationAccount ActiveAutomationAccount
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// The current account the code is working with.
    /// </summary>
    public Subscription ActiveSubscription
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// The automtion account resources.
    /// </summary>
    public IObservableCache<AutomationAccount, string> AutomationAccounts { get; }

    /// <summary>
    /// Attempts to connect to azure.
    /// </summary>
    public void ConnectToAzure()
    {
        // Sign-in is scoped to the active tenant, so without one there is nothing to authenticate
        // against.
        Tenant tenant = _tenantService.ActiveTenant;
        if (tenant == null)
        {
            throw new InvalidOperationException("No active tenant selected.");
        }

        try
        {
            // The broker needs the main window handle to parent its sign-in prompt, so this must
            // run after the main window exists. Formatting with "D" gives the hyphenated GUID
            // form. ClientId stays null when the tenant has no application id.
            InteractiveBrowserCredentialBrokerOptions brokerOptions = new(new WindowInteropHelper(Application.Current.MainWindow).Handle)
            {
                TenantId = tenant.TenantId.ToString("D"),

                // Don't use the WAM default account
                // https://github.com/Azure/azure-cli/issues/15850
                UseDefaultBrokerAccount = false,
                ClientId = tenant.ApplicationId?.ToString("D"),
                RedirectUri = new Uri(tenant.RedirectUri),
                TokenCachePersistenceOptions = new()
                {
                    Name = "Runbook Studio"
                },
            };
            InteractiveBrowserCredential browserCredential = new(brokerOptions);
            // Blocks until the interactive sign-in finishes, and throws if it fails. In that case,
            // ConnectionState and IsSignedIn keep their previous values.
            browserCredential.Authenticate();

            ArmClient armClient = new(browserCredential);
            // From here on, every forwarded operation goes through the ARM client instead of the
            // local database.
            ConnectionState = new ConnectedState(armClient, _dbContextFactory);
            IsSignedIn = true;

            // Notify that the service is now connected.
            _isConnectedObservable.OnNext(true);

            // Sync starts only after the connected state and the notification are in place.
            StartSynchronizingResources(armClient);
        }
        catch (AuthenticationFailedException ex)
        {
            // Authentication failures are shown to the user rather than rethrown, so callers
            // cannot tell from the return whether sign-in worked; they can watch IsSignedIn or
            // IsConnectedObservable instead.
            ShowError(ex.Message);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    /// <summary>
    /// The active account is going away.
    /// </summary>
    public void DisconnectFromAzure()
    {
        // Sync stops before the state swap, so an in-flight sync sees its token cancelled.
        // Listeners are notified only after the disconnected state is installed.
        IsSignedIn = false;
        StopSynchronizingResources();
        ConnectionState = new DisconnectedState(_dbContextFactory);
        _isConnectedObservable.OnNext(false);
    }

    /// <summary>
    /// Whether Azure sign in has completed.
    /// </summary>
    public bool IsSignedIn
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Lists the shared resources.
    /// </summary>
    public IList<T> ListSharedResources<T>(AutomationAccount automationAccount, Predicate<T> predicate = null) where T : AutomationEntity
    {
        // Reads the in-memory registry, not the database. The result is a new list, so callers can
        // change it without touching the registry.
        Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));

        // Only entities whose AccountId matches the account's Id are included; the optional
        // predicate narrows them further.
        IEnumerable<T> resources = _resourceRegistry.Where<T>(x => x.AccountId == automationAccount.Id);
        if (predicate != null)
        {
            List<T> output = [];
            output.AddRange(resources.Where(x => predicate(x)));
            return output;
        }

        List<T> entities = [];
        entities.AddRange(resources);
        return entities;
    }

    /// <summary>
    /// Finds a vailed subscription based on Id.
    /// </summary>
    public Subscription FindSubscription(string subscriptionId)
        => _resourceRegistry
            .ToList<Subscription>()
            .FirstOrDefault(s => s.SubscriptionId.Equals(subscriptionId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matches names case-insensitively, so "Backup" and "backup" resolve to the same entity.
    /// IsEntityNameUnique compares ordinally instead, which is case-sensitive.
    /// </summary>
    public TEntity LookupByName<TEntity>(AutomationAccount account, string name) where TEntity : AutomationEntity
    {
        ArgumentNullException.ThrowIfNull(account);
        IList<TEntity> allEntities = ListSharedResources<TEntity>(account);
        return allEntities.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets the list of subscriptions.
    /// </summary>
    public IObservableCache<Subscription, string> Subscriptions { get; }

    /// <summary>
    /// Connection started.
    /// </summary>
    public IObservable<bool> IsConnectedObservable => _isConnectedObservable;

    public Task<TEntity> UpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        return ConnectionState.UpdateAsync(entity);
    }

    /// <summary>
    /// Queries the database directly, not the registry. Returns null when no automation account is
    /// active or when no name matches. The name comparison is part of the database query, so its
    /// case handling follows the database. The returned entity comes from a context already
    /// disposed.
    /// </summary>
    public AutomationRunbook FindRunbookByName(string name)
    {
        if (ActiveAutomationAccount == null)
        {
            return null;
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Runbooks.FirstOrDefault(r => r.AccountId == ActiveAutomationAccount.Id && r.Name == name);
    }

    /// <summary>
    /// Same database lookup pattern as FindRunbookByName, applied to certificates.
    /// </summary>
    public AutomationCertificate FindCertificateByName(string name)
    {
        if (ActiveAutomationAccount == null)
        {
            return null;
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Certificates.FirstOrDefault(c => c.AccountId == ActiveAutomationAccount.Id && c.Name == name);
    }

    public AutomationConnection FindConnectionByName(string name)
    {
        if (ActiveAutomationAccount == null)
        {
            return null;
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Connections.FirstOrDefault(c => c.AccountId == ActiveAutomationAccount.Id && c.Name == name);
    }

    public AutomationCredential FindCredentialByName(string name)
    {
        if (ActiveAutomationAccount == null)
        {
            return null;
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Credentials.FirstOrDefault(c => c.AccountId == ActiveAutomationAccount.Id && c.Name == name);
    }

    public AutomationVariable FindVariableByName(string name)
    {
        if (ActiveAutomationAccount == null)
        {
            return null;
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Variables.FirstOrDefault(v => v.AccountId == ActiveAutomationAccount.Id && v.Name == name);
    }

    /// <summary>
    /// Returns an empty array rather than null when no automation account is active, so callers can
    /// enumerate the result directly.
    /// </summary>
    public IReadOnlyList<AutomationRunbook> GetAllRunbooks()
    {
        if (ActiveAutomationAccount == null)
        {
            return Array.Empty<AutomationRunbook>();
        }

        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
        return dbContext.Runbooks.Where(r => r.AccountId == ActiveAutomationAccount.Id).ToList();
    }

    /// <summary>
    /// Whether this reaches Azure or only the local database depends on the current
    /// ConnectionState.
    /// </summary>
    public async Task<TEntity> CreateOrUpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        return await ConnectionState.CreateOrUpdateAsync(entity);
    }

    public Task<Result> DeleteAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        return ConnectionState.DeleteAsync(entity, cancellationToken);
    }

    public Task<Result> DownloadAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        return ConnectionState.DownloadAsync(entity, cancellationToken);
    }

    public Task<Result> UpdateAsync(string resourceId, object values, CancellationToken cancellationToken = default)
    {
        return ConnectionState.UpdateAsync(resourceId, values, cancellationToken);
    }

    public async Task<TEntity> CreateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        return await ConnectionState.CreateAsync(entity);
    }

    /// <summary>
    /// Job clients exist only in the connected state; when disconnected, this throws instead of
    /// returning null.
    /// </summary>
    public IAutomationJobClient CreateJobClient(AutomationAccount account, AutomationRunbookJob job)
    {
        if (ConnectionState is ConnectedState connectedState)
        {
            return connectedState.CreateJobClient(account, job);
        }

        throw new InvalidOperationException("Cannot start test job when not connected to Azure.");
    }

    public IAutomationTestJobClient CreateTestJobClient(AutomationRunbook runbook)
    {
        if (ConnectionState is ConnectedState connectedState)
        {
            return connectedState.CreateTestJobClient(runbook);
        }

        throw new InvalidOperationException("Cannot start test job when not connected to Azure.");
    }

    /// <summary>
    /// Starts a runbook job, optionally on the named hybrid worker host, passing the parameters
    /// through to the connected state; throws when not connected.
    /// </summary>
    public async Task<Result<AutomationRunbookJob>> StartRunbookJobAsync(
        AutomationRunbook runbook,
        string hostName,
        IDictionary<string, string> parameters,
        CancellationToken cancellationToken = default)
    {
        if (ConnectionState is ConnectedState connectedState)
        {
            return await connectedState.StartRunbookJobAsync(runbook, hostName, parameters, cancellationToken);
        }

        throw new InvalidOperationException("Cannot start runbook job when not connected to Azure.");
    }

    /// <summary>
    /// Asks the connected state for a webhook URI for the account; throws when not connected.
    /// </summary>
    public async Task<Uri> GenerateUriWebhookAsync(
        AutomationAccount account,
        CancellationToken cancellationToken = default)
    {
        if (ConnectionState is ConnectedState connectedState)
        {
            return await connectedState.GenerateUriWebhookAsync(account, cancellationToken);
        }

        throw new InvalidOperationException("Cannot generate URI for webhook when not connected to Azure.");
    }

    /// <summary>
    /// Publish a draft runbook.
    /// </summary>
    public async Task<Result> PublishAsync(AutomationRunbook runbook, CancellationToken cancellationToken = default)
    {
        // Unlike the forwarded CRUD methods, publishing has no disconnected fallback and throws.
        if (ConnectionState is not ConnectedState connectedState)
        {
            throw new InvalidOperationException("Cannot publish runbook when not connected to Azure.");
        }

        return await connectedState.PublishAsync(runbook);
    }

    /// <summary>
    /// Uploading a draft likewise requires the connected state.
    /// </summary>
    public async Task UploadRunbookDraftAsync(AutomationRunbook runbook, CancellationToken cancellationToken = default)
    {
        if (ConnectionState is not ConnectedState connectedState)
        {
            throw new InvalidOperationException("Cannot upload draft when not connected to Azure.");
        }

        await connectedState.UploadDraftAsync(runbook);
    }


    /// <summary>
    /// Initializes data or other resources.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Seeds the registry from the database so the filtered caches have content before any sync
        // runs. Each table is loaded and added in turn, and AddOrUpdate replaces entries that
        // already exist.
        await using AutomationDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();

        List<Subscription> subscriptions = await dbContext.Subscriptions.ToListAsync();
        _resourceRegistry.AddOrUpdate(subscriptions);

        List<AutomationAccount> accounts = await dbContext.Accounts.ToListAsync();
        _resourceRegistry.AddOrUpdate(accounts);

        List<AutomationCertificate> certificates = await dbContext.Certificates.ToListAsync();
        _resourceRegistry.AddOrUpdate(certificates);

        List<AutomationConnectionType> connectionTypes = await dbContext.ConnectionTypes.ToListAsync();
        _resourceRegistry.AddOrUpdate(connectionTypes);

        List<AutomationConnection> connections = await dbContext.Connections.ToListAsync();
        _resourceRegistry.AddOrUpdate(connections);

        List<AutomationCredential> credentials = await dbContext.Credentials.ToListAsync();
        _resourceRegistry.AddOrUpdate(credentials);

        List<AutomationVariable> variables = await dbContext.Variables.ToListAsync();
        _resourceRegistry.AddOrUpdate(variables);

        List<AutomationJobSchedule> jobSchedules = await dbContext.JobSchedules.ToListAsync();
        _resourceRegistry.AddOrUpdate(jobSchedules);

        List<AutomationSchedule> schedules = await dbContext.Schedules.ToListAsync();
        _resourceRegistry.AddOrUpdate(schedules);

        List<HybridWorker> hybridWorkers = await dbContext.HybridWorkers.ToListAsync();
        _resourceRegistry.AddOrUpdate(hybridWorkers);

        List<AutomationRunbook> runbooks = await dbContext.Runbooks.ToListAsync();
        _resourceRegistry.AddOrUpdate(runbooks);

        List<AutomationWebhook> webhooks = await dbContext.Webhooks.ToListAsync();
        _resourceRegistry.AddOrUpdate(webhooks);
    }

    /// <summary>
    /// Is the name unique?
    /// </summary>
    public bool IsEntityNameUnique<T>(AutomationAccount account, string name) where T : AutomationEntity
    {
        // The comparison is ordinal and case-sensitive: with "Backup" present, "backup" counts as
        // unique.
        Ensure.Any.IsNotNull(account, nameof(account));
        return !ListSharedResources<T>(account).Any(x => x.Name.Equals(name, StringComparison.Ordinal));
    }

    /// <summary>
    /// Disposes this class in an override-friendly way.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        // The sync loop is cancelled before the caches and subjects it may feed are disposed.
        if (disposing)
        {
            StopSynchronizingResources();
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// A null subscription makes every account fail the filter; otherwise an account passes when
    /// its SubscriptionId equals the subscription's Id.
    /// </summary>
    private static Func<AutomationAccount, bool> CreateAutomationAccountFilter(Subscription subscription) =>
        automationAccount => subscription != null && automationAccount.SubscriptionId == subscription.Id;

    /// <summary>
    /// A subscription passes when its ManagedByTenants list contains the tenant's id, so one
    /// subscription can appear under several tenants.
    /// </summary>
    private static Func<Subscription, bool> CreateSubscriptionFilter(Tenant tenant) =>
        subscription => tenant != null && subscription.ManagedByTenants.Contains(tenant.TenantId);

    /// <summary>
    /// Writes one error entry per error in the result; a successful result has none, so nothing is
    /// logged.
    /// </summary>
    private void Log(Result result)
    {
        foreach (IError error in result.Errors)
        {
            this.Log().Error(error.Message);
        }
    }

    private static void LogInfo(string message)
    {
        Logger.Info(message);
    }

    /// <summary>
    /// Stores the account's ResourceId, or null when the selection is cleared.
    /// </summary>
    private void OnActiveAutomationAccountChanged()
        => _userOptions.ActiveAutomationAccount = ActiveAutomationAccount?.ResourceId;

    /// <summary>
    /// Clearing the subscription also clears the account. An account that already belongs to the
    /// new subscription is kept. Otherwise, the first enabled account by name is chosen: with
    /// enabled "beta" and "alpha" and a disabled "aaa", "alpha" is chosen.
    /// </summary>
    private void OnActiveSubscriptionChanged()
    {
        if (ActiveSubscription == null)
        {
            ActiveAutomationAccount = null;
            return;
        }

        if (ActiveAutomationAccount?.IsOwnedBy(ActiveSubscription) is true)
        {
            // Already has one and it hasn't changed - don't change it
            return;
        }

        IEnumerable<AutomationAccount> accounts =
            _resourceRegistry
                .ToList((AutomationAccount aa) =>
                            aa.SubscriptionId == ActiveSubscription.Id
                            && !aa.IsDisabled)
                .OrderBy(x => x.Name);

        AutomationAccount firstAccount = accounts.FirstOrDefault();
        if (firstAccount == null)
        {
            ActiveAutomationAccount = null;
            return;
        }

        // The account may not have passed the new filter yet, so selection waits until the cache
        // reports it.
        SelectWhenLoaded(firstAccount);
    }

    /// <summary>
    /// Saves the tenant name (null when cleared), then picks that tenant's first subscription by
    /// name. It reads from the database rather than the registry.
    /// </summary>
    private void OnActiveTenantChanged(Tenant tenant)
    {
        using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();

        _userOptions.ActiveTenant = tenant?.Name;

        if (tenant == null)
        {
            ActiveSubscription = null;
            return;
        }

        // ToList runs before Where, so the ManagedByTenants check runs in memory on every stored
        // subscription rather than in the database query.
        Subscription subscription =
                dbContext.Subscriptions
                    .AsNoTracking()
                    .ToList()
                    .Where(x => x.ManagedByTenants.Contains(tenant.TenantId))
                    .OrderBy(x => x.Name)
                    .FirstOrDefault();

        if (subscription == null)
        {
            ActiveSubscription = null;
            return;
        }

        // The subscription cache is re-filtering for the new tenant, so the selection is deferred
        // until the subscription appears there.
        SelectWhenLoaded(subscription);
    }

    /// <summary>
    /// Sets the active account when the filtered cache reports an Add for its ResourceId. The watch
    /// stays alive, so the item is selected again if it is removed and re-added, until a newer
    /// selection replaces this subscription.
    /// </summary>
    private void SelectWhenLoaded(AutomationAccount automationAccount)
    {
        _automationAccountSelector.Disposable =
            AutomationAccounts
                .Watch(automationAccount.ResourceId)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Where(x => x.Reason == ChangeReason.Add)
                .Subscribe(change => ActiveAutomationAccount = change.Current);
    }

    /// <summary>
    /// Same deferred selection for subscriptions, keyed by ResourceId and held in its own
    /// SerialDisposable.
    /// </summary>
    private void SelectWhenLoaded(Subscription subscription)
    {
        _subscriptionSelector.Disposable =
            Subscriptions
                .Watch(subscription.ResourceId)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Where(x => x.Reason == ChangeReason.Add)
                .Subscribe(change => ActiveSubscription = change.Current);
    }

    /// <summary>
    /// Start synchronization with Azure.
    /// </summary>
    private void StartSynchronizingResources(ArmClient armClient)
    {
        LogInfo("Start synchronizing Azure resources.");

        // Disposes the old source before creating a new one, so each start gets its own token.
        _cancelAutomationRefresh?.Dispose();
        _cancelAutomationRefresh = new CancellationTokenSource();
        // Defer with FromAsync starts a fresh sync on each subscription, and the lambda reads the
        // field at that moment, so it uses the current token.
        IObservable<Unit> syncObservable = Observable.Defer(() => Observable.FromAsync(() => SynchronizeAutomationResources(armClient, _cancelAutomationRefresh.Token)));
        // Syncs once immediately, then waits RefreshInterval after each sync completes before the
        // next. With a 5-minute interval and a 1-minute sync, runs start at 0, 6 and 12 minutes.
        IObservable<Unit> observable = Observable.Concat(syncObservable, Observable.Repeat(syncObservable.DelaySubscription(RefreshInterval)));
        // TakeUntil ends the loop when the token is cancelled. SubscribeOn keeps the first sync
        // off the calling thread, which is the UI thread during sign-in.
        _synchronizingStream.Disposable =
            observable.TakeUntil(Observable.Create<Unit>(o => _cancelAutomationRefresh.Token.Register(() => o.OnNext(Unit.Default))))
                .SubscribeOn(RxSchedulers.TaskpoolScheduler)
                .Subscribe();

        IsSignedIn = true;
    }

    private void StopSynchronizingResources()
    {
        LogInfo("Stop synchronizing Azure resources.");

        // Cancels but does not dispose the source; StartSynchronizingResources disposes it on the
        // next start.
        _cancelAutomationRefresh?.Cancel();
        IsSignedIn = false;
    }

    private async Task SynchronizeAutomationResources(ArmClient armClient, CancellationToken cancellationToken)
    {
        try
        {
            // A run scheduled after cancellation exits without contacting Azure.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            DateTimeOffset start = DateTimeOffset.Now;
            LogInfo("Synchronizing with Azure.");

            // Ensure throws if the tenant has been cleared; the general catch below then
            // disconnects.
            AzureResourceSynchronizer synchronizer = new(Ensure.Any.IsNotNull(_tenantService.ActiveTenant), armClient, _dbContextFactory);
            Result synchronizeResult = await synchronizer.SynchronizeAsync(cancellationToken);
            // Errors inside a failed Result are only logged and do not stop the loop; only thrown
            // exceptions do.
            Log(synchronizeResult);

            double elapsedSeconds = (DateTimeOffset.Now - start).TotalSeconds;
            LogInfo($"Synchronized with Azure in {elapsedSeconds} seconds.");
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            LogInfo("Synchronization with Azure was cancelled.");
        }
        catch (Exception ex)
        {
            this.Log().Error(ex.Message);
            // Disconnecting cancels the token, so TakeUntil stops further repeats after an
            // unexpected failure.
            DisconnectFromAzure();
        }
    }
}
