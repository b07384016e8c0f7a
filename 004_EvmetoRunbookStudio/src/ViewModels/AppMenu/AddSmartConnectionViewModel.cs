/*
 * Backs a dialog that creates a smart connection from a chosen tenant, name, description and
 * connection type, plus one value for each field that type defines. Choosing a type runs
 * ResetConnectionFields, which fills the value dictionary with defaults and replaces the
 * field-definition list. That list is transformed into field view models whose edits write back
 * into the same dictionary, so the dictionary and the view models stay in step. A throttled lookup
 * keeps IsNameUnique current for the name and tenant. DoSave builds the connection from the
 * properties and the dictionary and hands it to the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class AddSmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
{
    /// <summary>
    /// The chained constructor runs first, so the subscriptions already exist. Setting
    /// ConnectionType here gets past their Skip(1) and runs ResetConnectionFields, so the fields
    /// are shown at once and the type stays locked.
    /// </summary>
    public AddSmartConnectionViewModel(SmartConnectionType connectionType, ISmartConnectionService connectionService, IMessageService messageService, ITenantService tenantService, IViewModelFactory viewModelFactory) : this(connectionService, messageService, tenantService, viewModelFactory)
    {
        ConnectionType = connectionType;
        CanChangeConnectionType = false;
    }

    public AddSmartConnectionViewModel(ISmartConnectionService connectionService, IMessageService messageService, ITenantService tenantService, IViewModelFactory viewModelFactory) : base(messageService)
    {
        Ensure.Any.IsNotNull(tenantService, nameof(tenantService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        
        _connectionService = EnsureArg.IsNotNull(connectionService, nameof(connectionService));

        CanChangeConnectionType = true;
        Value = Optional<SmartConnection>.None;

        // Every change to the tenant set picks the tenant again: the active tenant if there is
        // one, otherwise the first by name, or null when the list is empty.
        tenantService.Connect()
                     .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name))
                     .ObserveOn(RxSchedulers.MainThreadScheduler)
                     .Bind(out _tenants)
                     .ToCollection()
                     .Subscribe(x => Tenant = tenantService.ActiveTenant
                                              ?? x.FirstOrDefault())
                     .DisposeWith(_cleanUp);

        _connectionTypes = connectionService.ListConnectionTypes()
                                            .OrderBy(x => x.ConnectionTypeName)
                                            .ToList();

        // Each definition becomes a view model seeded from the dictionary. The values must
        // therefore be stored before the definitions are added. DisposeMany disposes the view
        // models a reset removes.
        var connectionFieldViewModels = _connectionFields.Connect()
                                                         .Transform(x => viewModelFactory.SmartConnectionFieldDefinition(x,
                                                                                                                          GetFieldValue(x.Name)))
                                                         .DisposeMany()
                                                         .AsObservableList()
                                                         .DisposeWith(_cleanUp);

        connectionFieldViewModels.Connect()
                                 .ObserveOnMainThread()
                                 .Bind(out _connectionFieldViewModels)
                                 .Subscribe()
                                 .DisposeWith(_cleanUp);

        // Edits flow back into the dictionary, with null stored as an empty string, so DoSave
        // reads the latest values.
        connectionFieldViewModels.Connect()
                                 .WhenPropertyChanged(x => x.Value)
                                 .Subscribe(x => SetFieldValue(x.Sender.Name,
                                                               x.Value ?? string.Empty))
                                 .DisposeWith(_cleanUp);

        // Empty names are filtered out, so clearing the name keeps the last result.
        // StartWith(true) treats the name as unique until the first throttled check runs. A match
        // for this name and tenant name gives false.
        this.WhenAnyValue(x => x.Name,
                          x => x.Tenant)
            .ThrottleUserInput()
            .Where(x => !string.IsNullOrEmpty(x.Item1))
            .Select(x => !connectionService.TryGetSmartConnection(x.Item1,
                                                                  x.Item2?.Name ?? string.Empty,
                                                                  out _))
            .StartWith(true)
            .BindTo(this,
                    x => x.IsNameUnique);

        // Skip(1) drops the null emitted when the subscription starts, so a reset runs only after
        // ConnectionType is actually set.
        this.WhenAnyValue(x => x.ConnectionType)
            .Skip(1)
            .WhereNotNull()
            .Subscribe((_) => ResetConnectionFields());
    }

    private readonly SourceList<SmartConnectionFieldDefinition> _connectionFields = new();
    private readonly ReadOnlyObservableCollection<Tenant> _tenants;
    /// <summary>
    /// Keyed by field name. It can hold entries for fields that have no view model, such as those
    /// removed by ExcludeLicenseKey.
    /// </summary>
    private readonly Dictionary<string, string> _fieldValues = [];
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> _connectionFieldViewModels;
    private readonly ISmartConnectionService _connectionService;
    private readonly List<SmartConnectionType> _connectionTypes;
    private static readonly IValidator<AddSmartConnectionViewModel> Validator = new AddSmartConnectionValidator();
    private SmartConnectionType? _connectionType;
    private bool _isNameUnique;
    private string _name = string.Empty;
    private string _description = string.Empty;
    private Tenant? _tenant;
    public SmartConnectionType? ConnectionType
    {
        get => _connectionType;
        set => this.RaiseAndSetIfChanged(ref _connectionType,
                                         value);
    }

    public bool CanChangeConnectionType { get; }

    public ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> ConnectionFields => _connectionFieldViewModels;

    public IEnumerable<SmartConnectionType> ConnectionTypes => _connectionTypes;

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description,
                                         value);
    }

    public bool IsNameUnique
    {
        get => _isNameUnique;
        set => this.RaiseAndSetIfChanged(ref _isNameUnique,
                                         value);
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name,
                                         value);
    }

    public Tenant? Tenant
    {
        get => _tenant;
        set => this.RaiseAndSetIfChanged(ref _tenant,
                                         value);
    }

    public ReadOnlyCollection<Tenant> Tenants => _tenants;

    [NotValidated]
    public Optional<SmartConnection> Value { get; private set; }

    /// <summary>
    /// An unknown name gives an empty string instead of throwing.
    /// </summary>
    public string GetFieldValue(string name)
        => _fieldValues.TryGetValue(name,
                                    out var value)
               ? value
               : string.Empty;

    public void SetFieldValue(string name,
                              string value)
    {
        // The property-changed name is the field name, which is the name ResetConnectionFields
        // registers for validation.
        _fieldValues[name] = value;
        this.RaisePropertyChanged(name);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        var now = DateTimeOffset.UtcNow;
        // TenantName falls back to an empty string, but TenantId stays null when no tenant is
        // chosen.
        var smartConnection = new SmartConnection { Name = Name, Description = Description, ConnectionType = ConnectionType.ConnectionTypeName, Module = ConnectionType.IntegrationModuleName, CreationTime = now, LastModifiedTime = now, TenantName = Tenant?.Name ?? string.Empty, TenantId = Tenant?.TenantId};

        // Copies every stored value, including fields that were never shown in the dialog.
        smartConnection.Values.AddRange(_fieldValues);

        _connectionService.AddOrUpdate(smartConnection);

        Value = smartConnection;
        return Task.FromResult<bool?>(true);
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    protected override void OnValidationResultChanged()
    {
        // Groups errors by a non-empty string CustomState. For example, two errors tagged "Port"
        // both go to the field named "Port", and every other field gets an empty result, which
        // clears any earlier errors.
        var fieldResults = ValidationResult.Errors
                                           .Where(x => x.CustomState is string { } value && value.IsNotNullOrEmpty())
                                           .GroupBy(x => x.CustomState)
                                           .ToDictionary(x => x.Key,
                                                         x => x.ToList());

        foreach (var field in ConnectionFields)
        {
            field.ValidationResult = fieldResults.TryGetValue(field.Name, out var results)
                                         ? new(results)
                                         : new();
        }
    }

    private void ResetConnectionFields()
    {
        if (ConnectionType is null)
        {
            return;
        }

        // Unregisters the previous type's field names before the new names are registered.
        RemovePropertiesForValidation(_connectionFields.Items
                                                       .Select(x => x.Name));

        var connectionFields = ConnectionType.ConnectionFields
                                             .ExcludeLicenseKey()
                                             .ToList();

        AddPropertiesForValidation(connectionFields.Select(x => x.Name));

        _fieldValues.Clear();

        // This iterates the unfiltered definitions, so excluded fields still get defaults that are
        // saved with the connection.
        foreach (var field in ConnectionType.ConnectionFields)
        {
            _fieldValues[field.Name] = GetDefaultValue(field);
        }

        // Clears and refills in one edit, so subscribers see a single change set. Because the
        // dictionary was filled above, the new view models start with the defaults.
        _connectionFields.Edit(updater =>
                               {
                                   updater.Clear();
                                   updater.AddRange(connectionFields);
                               });
    }

    internal static string GetDefaultValue(SmartConnectionFieldDefinition field)
    {
        var defaultFieldValue = field.DefaultValue;
        // A non-empty declared default wins. Otherwise the default is taken from the type named in
        // TypeName, and Type.GetType returns null for a name it cannot resolve, which ends as an
        // empty string.
        if (defaultFieldValue.IsNotNullOrEmpty())
        {
            return defaultFieldValue;
        }

        var type = Type.GetType(field.TypeName);

        return (type?.GetDefaultValue())
            ?.ToString() ?? string.Empty;
    }
}
