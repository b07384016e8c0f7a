/*
 * Drives a dialog that copies an existing smart connection under a new name and tenant. The
 * constructor clones the source, loads its connection type's field definitions into a source list
 * and projects them into field view models seeded from the clone. Edits flow back into the clone
 * through SetFieldValue, and a throttled check reports whether the name and tenant pair is free.
 * DoSave stamps the clone, stores it and exposes it as Value, and validation errors are routed to
 * field view models by field name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public class CopySmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
{
    private static readonly CopySmartConnectionValidator Validator = new();
    private readonly ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> _connectionFieldViewModels;
    private readonly ReadOnlyObservableCollection<Tenant> _tenants;
    private readonly ISmartConnectionService _connectionService;

    private readonly SmartConnection _smartConnection;
    private readonly CompositeDisposable _cleanUp = new();
    private readonly SourceList<SmartConnectionFieldDefinition> _connectionFields = new();

    public CopySmartConnectionViewModel(
        SmartConnection connection,
        ISmartConnectionService connectionService,
        IMessageService messageService,
        ITenantService tenantService,
        IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(tenantService);
        ArgumentNullException.ThrowIfNull(connectionService);
        ArgumentNullException.ThrowIfNull(viewModelFactory);

        _smartConnection = new SmartConnection(connection); // Clone the connection to avoid modifying the original instance until changes are saved
        _connectionService = connectionService;

        // Name starts empty so the copy has to be given its own name; Value stays None until
        // DoSave runs.
        Name = string.Empty;
        Description = connection.Description;
        ConnectionType = connection.ConnectionType;
        Value = Optional<SmartConnection>.None;

        var connectionType = connectionService.GetConnectionType(ConnectionType);
        if (connectionType is null)
        {
            throw ExceptionFactory.ConnectionTypeNotFoundException(ConnectionType);
        }

        _connectionFields.AddRange(connectionType.ConnectionFields.ExcludeLicenseKey());
        // Registers every field name for validation; these are the same names SetFieldValue raises
        // as property changes.
        AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

        // Each field view model is created with the clone's current value for that field, or an
        // empty string when there is none.
        var observableConnectionFieldVms = _connectionFields.Connect().Transform(x => viewModelFactory.SmartConnectionFieldDefinition(x, GetFieldValue(x.Name))).AsObservableList().DisposeWith(_cleanUp);
        observableConnectionFieldVms.Connect().ObserveOnMainThread().Bind(out _connectionFieldViewModels).Subscribe().DisposeWith(_cleanUp);

        // notifyOnInitialValue is false so the seeded values are not written back; later edits
        // store a null value as an empty string.
        observableConnectionFieldVms.Connect().WhenPropertyChanged(x => x.Value, notifyOnInitialValue: false).Subscribe(x => SetFieldValue(x.Sender.Name, x.Value ?? string.Empty)).DisposeWith(_cleanUp);

        // Tenants are sorted by name and bound on the main thread; 25 is the change count above
        // which the bound collection is reset instead of patched.
        var observableTenants = tenantService.Connect().Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name)).ObserveOn(RxSchedulers.MainThreadScheduler).Bind(out _tenants, 25);
        observableTenants.ToCollection().Subscribe(x =>
        {
            // Runs on every tenant list change. The source connection's tenant is chosen when it
            // can be found by name, otherwise the first sorted tenant, or null if there are none.
            if (!string.IsNullOrEmpty(connection.TenantName) && tenantService.TryFindByName(connection.TenantName, out var foundTenant))
            {
                Tenant = foundTenant;
            }
            else
            {
                Tenant = x.FirstOrDefault();
            }
        }).DisposeWith(_cleanUp);

        // Empty names are skipped, which leaves the last result in place, and StartWith(true)
        // shows the name as unique before any check runs; with no tenant the lookup uses an empty
        // tenant name.
        this.WhenAnyValue(x => x.Name, x => x.Tenant)
        .ThrottleUserInput()
        .Where(x => !string.IsNullOrEmpty(x.Item1))
        .Select(x => !connectionService.TryGetSmartConnection(x.Item1, x.Item2?.Name ?? string.Empty, out _))
        .StartWith(true)
        .BindTo(this, x => x.IsNameUnique);
    }

    public ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;

    public string ConnectionType { get; }
    public string Description
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool IsNameUnique
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public string Name
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public Tenant? Tenant
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public ReadOnlyCollection<Tenant> Tenants => _tenants;

    public Optional<SmartConnection> Value { get; private set; }
    public string GetFieldValue(string name)
    {
        // A missing key leaves value null, so absent and empty entries both return an empty
        // string.
        _smartConnection.Values.TryGetValue(name, out var value);

        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return value;
    }

    public void SetFieldValue(string name, string value)
    {
        _smartConnection.Values[name] = value;

        this.RaisePropertyChanged(name);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        _smartConnection.Name = Name;
        _smartConnection.TenantName = Tenant?.Name ?? string.Empty;
        _smartConnection.TenantId = Tenant?.TenantId;
        // Only the clone is changed and saved; the connection passed to the constructor keeps its
        // values.
        _smartConnection.LastModifiedTime = DateTimeOffset.UtcNow;
        _smartConnection.Description = Description;

        _connectionService.AddOrUpdate(_smartConnection);
        Value = Optional<SmartConnection>.Create(_smartConnection);

        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    protected override void OnValidationResultChanged()
    {
        // Errors whose CustomState holds a non-empty field name are grouped by that name, so two
        // errors tagged Host both land in the Host field's result.
        var errors = ValidationResult.Errors.Where(x => x.CustomState is string name && name.IsNotNullOrEmpty()).GroupBy(x => x.CustomState).ToDictionary(x => x.Key, x => x.ToList());
        foreach (var connectionField in ConnectionFields)
        {
            // Fields without errors get a fresh empty result, which clears errors left over from
            // an earlier validation.
            connectionField.ValidationResult = errors.TryGetValue(connectionField.Name, out var error) ? new ValidationResult(error) : new ValidationResult();
        }
    }
}
