/*
 * Shows the tenants from the tenant service, sorted by name, and keeps one of them selected as the
 * active tenant. Each change to the list picks the service's active tenant, or else the first
 * tenant by name. Later user choices are written back to the service. IsConnected follows the
 * Azure service's sign-in state on the main thread.
 */
using DynamicData;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;


namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class AccountMenuViewModel : ReactiveUI.ReactiveObject, IDisposable
{
    private readonly ReadOnlyObservableCollection<Tenant> _tenants;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isConnected;
    private readonly CompositeDisposable _cleanUp;
    private Tenant _activeTenant;

    public AccountMenuViewModel(IDialogService dialogService, IAzureService azureService, ITenantService tenantService)
    {
        EnsureThat.Ensure.Any.IsNotNull(azureService);
        EnsureThat.EnsureArg.IsNotNull(dialogService);

        ManageTenants = ReactiveUI.ReactiveCommand.Create(dialogService.ShowTenantsDialog);

        // Sorts ascending by Name. The threshold of 100 passed to Sort controls when it resets
        // rather than applying changes one at a time.
        var cleanup = tenantService.Connect()
            .Sort(DynamicData.Binding.SortExpressionComparer<Tenant>.Ascending(x => x.Name), SortOptimisations.None, 100)
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Bind(out _tenants)
            .ToCollection()
            .Subscribe(x =>
            {
                // With no active tenant and an empty list, FirstOrDefault gives null, so
                // ActiveTenant is cleared.
                ActiveTenant = tenantService.ActiveTenant ?? x.FirstOrDefault();
            });

        _isConnected = azureService
            .WhenAnyValue(x => x.IsSignedIn)
            .ToProperty(this, x => x.IsConnected, scheduler: ReactiveUI.RxSchedulers.MainThreadScheduler);

        // Disposing this stops the list feed and the sign-in tracking.
        _cleanUp = new CompositeDisposable(cleanup, _isConnected);

        this.WhenAnyValue(x => x.ActiveTenant)
            .Skip(2)
            .Where(x => x != null)
            .BindTo(tenantService, x => x.ActiveTenant);
    }

    public bool IsConnected => _isConnected.Value;

    public ICommand ManageTenants { get; }

    public Tenant ActiveTenant
    {
        get { return _activeTenant; }
        set { this.RaiseAndSetIfChanged(ref _activeTenant, value); }
    }

    public ReadOnlyObservableCollection<Tenant> Tenants => _tenants;

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
