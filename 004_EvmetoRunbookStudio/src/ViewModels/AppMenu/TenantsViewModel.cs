using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

/// <summary>
/// Manage tenants menu
/// </summary>
public sealed class TenantsViewModel : DialogWindowBase
{
    private readonly ReadOnlyObservableCollection<TenantViewModel> _tenants;
    private readonly ITenantService _tenantService;
    private readonly IDialogService _dialogService;
    private readonly IAzureService _azureService;
    private readonly CompositeDisposable _cleanUp;
    private TenantViewModel _selectedItem;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="azureService"></param>
    /// <param name="dialogService"></param>
    /// <param name="messageService"></param>
    /// <param name="tenantService"></param>
    public TenantsViewModel(
        IAzureService azureService,
        IDialogService dialogService,
        IMessageService messageService,
        ITenantService tenantService)
        : base(messageService)
    {
        _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));
        _tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));
        _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));

        // The list is sorted by name after it is wrapped in view models. It is marshalled to the
        // UI thread before binding because the bound collection is shown in WPF. The 25 is the
        // batch size at which DynamicData resets the bound collection instead of applying changes
        // one by one.
        var subscription = tenantService
            .Connect()
            .Transform(x => new TenantViewModel(x))
            .Sort(SortExpressionComparer<TenantViewModel>.Ascending(x => x.Model.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _tenants, 25)
            .Subscribe();

        Create = ReactiveCommand.Create(OnAddTenant);

        // Update and Delete are allowed when signed out, or when the selected tenant is not the
        // active one, so the tenant in use cannot be edited while connected. When no item is
        // selected, the chain yields null, which only counts as "allowed" if the active tenant is
        // not also null.
        var selectionChanged = this.WhenAnyValue(x => x.SelectedItem.Model)
            .Select(x => !azureService.IsSignedIn
                         || x != tenantService.ActiveTenant);
        Update = ReactiveCommand.Create(OnUpdateTenant, selectionChanged);
        Delete = ReactiveCommand.Create(OnDeleteTenant, selectionChanged);
        Delete.ThrownExceptions.Subscribe(ShowError);

        Export = ReactiveCommand.CreateFromTask(OnExport);
        Export.ThrownExceptions.Subscribe(ShowError);

        // Import is only available while signed out.
        var serviceNotConnected = this.WhenAnyValue(x => x._azureService.IsSignedIn)
            .SelectInverse();
        Import = ReactiveCommand.Create(OnImport, serviceNotConnected);
        Import.ThrownExceptions.Subscribe(ShowError);

        // Only the list subscription and Import are disposed here; the other commands are not
        // added to this container.
        _cleanUp = new CompositeDisposable(
            subscription,
            Import);
    }

    /// <summary>
    /// Gets the create command
    /// </summary>
    public ReactiveCommand<Unit, Unit> Create { get; }

    /// <summary>
    /// Gets the delete command
    /// </summary>
    public ReactiveCommand<Unit, Unit> Delete { get; }

    /// <summary>
    /// Gets the export command
    /// </summary>
    public ReactiveCommand<Unit, Unit> Export { get; }

    /// <summary>
    /// Import command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> Import { get; }

    /// <summary>
    /// Selected item
    /// </summary>
    public TenantViewModel SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    /// <summary>
    /// Gets the tenants
    /// </summary>
    public ReadOnlyObservableCollection<TenantViewModel> Tenants => _tenants;

    /// <summary>
    /// Gets the update command
    /// </summary>
    public ReactiveCommand<Unit, Unit> Update { get; }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Shows the dialog to add a tenant.
    /// </summary>
    private void OnAddTenant() => _dialogService.ShowAddOrUpdateTenantDialog(null);

    /// <summary>
    /// Deletes the selected tenant after confirmation.
    /// </summary>
    private void OnDeleteTenant()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // The warning states that removing the registration also removes its Smart Connections,
        // because the delete cascades.
        var message = "Are you sure you want to delete the tenant registration '" + SelectedItem.Name + "'? "
                      + "All of the Smart Connections associated with this tenant will also be removed.";

        if (ShowYesOrNo(message) == MessageBoxResult.Yes)
        {
            _tenantService.Delete(SelectedItem.Model);
        }
    }

    /// <summary>
    /// Exports the tenants to a file chosen by the user.
    /// </summary>
    private async Task OnExport()
    {
        // An empty or null path means the user cancelled the dialog, so nothing is exported.
        var path = _dialogService.ShowSaveFileDialog(null, "JSON Files (*.json)|*.json|All Files (*.*)|*.*", ".json");

        if (!string.IsNullOrEmpty(path))
        {
            await _tenantService.ExportAsync(path);
        }
    }

    /// <summary>
    /// Shows the dialog to import tenants.
    /// </summary>
    private void OnImport()
    {
        _dialogService.ShowImportTenantsDialog();
    }

    /// <summary>
    /// Shows the dialog to update the selected tenant.
    /// </summary>
    private void OnUpdateTenant()
    {
        // The selection can be cleared after the command's can-execute check ran, so it is checked
        // again before the dialog opens.
        if (SelectedItem is null)
        {
            return;
        }

        _dialogService.ShowAddOrUpdateTenantDialog(SelectedItem.Model);
    }
}
