/*
 * A dialog view model that creates a new automation connection on an account or edits an existing
 * one. The constructor loads the account's connection types and, when editing, fills the form from
 * the connection. It then wires reactive pipelines: a name-uniqueness check, a list of field
 * definitions turned into field view models bound to the UI, and a path that writes field edits
 * back into `_fieldValues`. Picking another connection type rebuilds the fields, their validation
 * registrations, browser defaults and the license state. Saving copies the collected values into
 * `Connection` and hands it to the service, and validation errors are routed back to fields by
 * name.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentResults;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using ReactiveUI;



namespace Evmeto.RunbookStudio.ViewModels.Automation;


public sealed class AddOrUpdateAutomationConnectionViewModel : SaveDialogWindowBase
{
    public AddOrUpdateAutomationConnectionViewModel(
        AutomationAccount account,
        IAutomationConnectionService connectionService,
        IMessageService messageService,
        AutomationConnection? connection = null)
        : base(messageService)
    {
        _connectionService = Ensure.Any.IsNotNull(connectionService);
        // Uses the `account` parameter, not the `Account` property, which is assigned on the next
        // line; types are sorted by name for display.
        _connectionTypes.AddRange(_connectionService.ListConnectionTypes(account).OrderBy(ct => ct.Name));
        Account = Ensure.Any.IsNotNull(account);
        Connection = connection;

        if (connection != null)
        {
            ConnectionId = connection.Id;
            ConnectionName = connection.Name;
            Description = connection.Description;
            var targetConnectionTypeName = connection.ConnectionTypeName;
            // When editing, the type is matched by Id among the account's types; if none matches,
            // construction fails with an exception that carries the type name.
            ConnectionType = _connectionTypes.FirstOrDefault(ct => ct.Id == connection.ConnectionTypeId)
                ?? throw ExceptionFactory.ConnectionTypeNotFoundException(targetConnectionTypeName);

            // Values and fields are filled before the pipelines below exist, so the existing
            // fields get view models when the source list is first connected. `_fieldDefaults` is
            // still empty at this point, so edited connections get no browser defaults.
            _fieldValues.AddRange(connection.FieldValues);
            _connectionFields.AddRange(ListConnectionFields());
            
            AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));
            UpdateLicenseKey();
        }

        // Uniqueness is only queried for new connections (`ConnectionId` is 0) with a non-empty
        // name. `StartWith(true)` makes the flag start as unique, and clearing the name keeps the
        // last result.
        this.WhenAnyValue(x => x.ConnectionName)
           .Where(x => ConnectionId == 0 && x.IsNotNullOrEmpty())
           .Select(x => _connectionService.IsConnectionNameUnique(Account, x))
           .StartWith(true) 
           .BindTo(this, x => x.IsNameUnique);

        var connectionFields = _connectionFields
                              .Connect()
                              .Transform(x => {
                                  // Each definition becomes a field view model seeded from
                                  // `_fieldValues` by name, or an empty string if the name is
                                  // missing.
                                  var viewModel = CreateConnectionFieldViewModel(x, GetFieldValue(x.Name));
                                  InitConnectionField(viewModel);
                                  return viewModel;
                              })
                              .AsObservableList()
                              .DisposeWith(_cleanUp);

        // Switching to the main thread before `Bind` keeps UI-bound collection changes on the
        // dispatcher.
        connectionFields.Connect()
                        .ObserveOnMainThread()
                        .Bind(out _connectionFieldViewModels)
                        .Subscribe()
                        .DisposeWith(_cleanUp);

        // `false` suppresses the initial value, so only later edits are pushed; a null value is
        // stored as an empty string.
        connectionFields.Connect()
                        .WhenPropertyChanged(x => x.Value, false)
                        .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value ?? string.Empty))
                        .DisposeWith(_cleanUp);

        // `Skip(1)` drops the current value emitted on subscription, including one set while
        // editing, so only later selections rebuild the fields.
        this.WhenAnyValue(x => x.ConnectionType)
            .Skip(1)
            .Subscribe(_ => ConnectionTypeChanged());
    }

    public AutomationAccount Account { get; }

    public AutomationConnection? Connection { get; private set; }

    /// <summary>
    /// Zero marks a new connection: it enables the uniqueness check and is copied to
    /// `Connection.Id` on save.
    /// </summary>
    public int ConnectionId { get; set; }

    public ReadOnlyObservableCollection<ConnectionFieldViewModelBase> ConnectionFields
        => _connectionFieldViewModels;

    public string ConnectionName
    {
        get => _connectionName;
        set => this.RaiseAndSetIfChanged(ref _connectionName, value);
    }

    public AutomationConnectionType? ConnectionType
    {
        get => _connectionType;
        set => this.RaiseAndSetIfChanged(ref _connectionType, value);
    }

    public IEnumerable<AutomationConnectionType> ConnectionTypes
        => _connectionTypes;

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }

    public bool IsLicenseRequired
    { get; private set; }

    public bool IsModuleLoaded
    { get; private set; }

    public bool IsNameUnique
    {
        get => _nameUnique;
        private set => this.RaiseAndSetIfChanged(ref _nameUnique, value);
    }

    public string LicenseKey
    {
        get => _licenseKey;
        set => this.RaiseAndSetIfChanged(ref _licenseKey, value); // LicenseKey is not a connection asset field
    }

    /// <summary>
    /// Encrypted definitions get the secure field view model; all others get the plain one.
    /// </summary>
    public static ConnectionFieldViewModelBase CreateConnectionFieldViewModel(AutomationConnectionFieldDefinition connectionField, string value)
    {
        Ensure.Any.IsNotNull(connectionField);

        if (connectionField.IsEncrypted)
        {
            return new SecureConnectionFieldViewModel(connectionField, value);
        }

        return new ConnectionFieldViewModel(connectionField, value);
    }

    public string GetFieldValue(string name)
    {
        _fieldValues.TryGetValue(name, out var value);
        return value ?? string.Empty;
    }

    /// <summary>
    /// Disposes the field pipelines collected in `_cleanUp` before the base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override async Task DoSave()
    {
        Ensure.Any.IsNotNull(ConnectionType);
        Ensure.String.IsNotEmptyOrWhiteSpace(ConnectionName);

        // The user can decline the missing-password warning; the result is then a failure carrying
        // `SaveCancelled` rather than an error.
        if (!CheckForOptionalPasswordFields())
        {
            Result = Result.Fail(SaveCancelled.Instance);
            return;
        }

        // A connection is created only on the first save of a new entry; later saves and edits
        // reuse the existing object.
        Connection ??= Account.NewConnection(ConnectionType, ConnectionName);

        Connection.Id = ConnectionId;
        Connection.Description = Description;
        Connection.FieldValues = _fieldValues;
        Connection.CleanFieldValues(ConnectionType);

        // The license key is written after `CleanFieldValues`, because `ListConnectionFields`
        // excludes it and it never passes through `_fieldValues` editing.
        if (IsLicenseRequired)
        {
            Connection.FieldValues["LicenseKey"] = LicenseKey;
        }

        Result = await _connectionService.CreateOrUpdateAsync(Connection);
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await _validator.ValidateAsync(this);
    }

    protected override void OnValidationResultChanged()
    {
        // Only errors whose `CustomState` is a non-empty string are kept, grouped by that string,
        // which is matched against field names.
        var errorsByObject = ValidationResult.Errors
                                             .Where(x => x.CustomState is string s && s.IsNotNullOrEmpty())
                                             .GroupBy(x => x.CustomState)
                                             .ToDictionary(x => x.Key, x => x.ToList());

        foreach (var connectionField in ConnectionFields)
        {
            // Every field gets a fresh result, so a field with no current errors has its earlier
            // errors cleared.
            connectionField.ValidationResult = errorsByObject.TryGetValue(connectionField.Name, out var errors)
                ? new ValidationResult(errors)
                : new ValidationResult();
        }
    }

    private bool CheckForOptionalPasswordFields()
    {
        if (ConnectionType is null)
        {
            return false;
        }

        // Collect all optional password fields
        var passwordFields = ConnectionType.FieldDefinitions
            .Where(x => x is { IsEncrypted: true, IsOptional: true })
            .ToList();

        // If there are no optional password fields, we don't need to check
        if (passwordFields.Count == 0)
        {
            return true;
        }

        // Check if at least one of the optional password fields has a value set
        // if so, we don't need to display the warning
        var hasPasswordValueSet = passwordFields.Any(x => _fieldValues.TryGetValue(x.Name, out var value) && value.IsNotNullOrEmpty());
        if (hasPasswordValueSet)
        {
            return true;
        }

        // Neither of the cases above applies, so saving goes ahead only if the user answers Yes to
        // the warning.
        return ShowYesOrNo(CommonStrings.UndefinedPasswordWarning) == MessageBoxResult.Yes;
    }

    private void ConnectionTypeChanged()
    {
        using var _ = ShowBusyCursor();

        // update validation and clear field values
        RemovePropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

        var connectionFields = ListConnectionFields();

        AddPropertiesForValidation(connectionFields.Select(x => x.Name));

        // Browser defaults must be loaded before the `Edit` below, because the `Transform`
        // pipeline calls `InitConnectionField`, which reads `_fieldDefaults`.
        UpdateBrowserValues(ConnectionType!.Name);

        // `ToDictionary` throws if two fields share a name.
        var fieldValues = connectionFields.ToDictionary(x => x.Name, GetDefaultValue);

        // The values are replaced before the list changes, so new view models read the defaults
        // through `GetFieldValue`.
        _fieldValues.Clear();
        _fieldValues.AddRange(fieldValues);

        // Clear and add run in one batch, so subscribers see a single change set.
        _connectionFields.Edit(updater =>
        {
            updater.Clear();
            updater.AddRange(connectionFields);
        });

        UpdateLicenseKey();
    }

    private static string GetDefaultValue(AutomationConnectionFieldDefinition field)
    {
        // A type name that `Type.GetType` cannot resolve yields an empty string instead of an
        // exception.
        return Type.GetType(field.TypeName, throwOnError: false)?.GetDefaultValue()?.ToString() ?? string.Empty;
    }

    private void InitConnectionField(ConnectionFieldViewModelBase viewModel)
    {
        // Only non-secure field view models receive browser choices and defaults.
        if (viewModel is not ConnectionFieldViewModel vm)
        {
            return;
        }

        // check if we can get the default values from the connection browser
        if (!_fieldDefaults.TryGetValue(viewModel.Name, out var defaults))
        {
            return;
        }

        vm.Values.AddRange(defaults.Values);
        vm.Value = defaults.DefaultValue;
        // Also writes the default into `_fieldValues`, replacing the value the view model was
        // seeded with.
        SetFieldValue(vm.Name, defaults.DefaultValue ?? string.Empty);
    }

    private AutomationConnectionFieldDefinition[] ListConnectionFields()
    {
        // get the fields of the selected type, ignore the LicenseKey fields
        return ConnectionType?.FieldDefinitions
            .Where(x => x.Name.NotEqualsIgnoreCase(SmartConnection.AutomationAttributeNames.LicenseKeyFieldName))
            .Select(x => x.Copy())
            .ToArray() ?? [];
    }

    private void SetFieldValue(string name, string value)
    {
        // Comparison is ordinal and case-sensitive; an identical value returns early and raises no
        // notification.
        if (_fieldValues.TryGetValue(name, out var currentValue) && currentValue.Equals(value, StringComparison.Ordinal))
        {
            return;
        }

        _fieldValues[name] = value;
        // The notification uses the field name, the same names registered with
        // `AddPropertiesForValidation`.
        this.RaisePropertyChanged(name);
    }

    private void UpdateBrowserValues(string connectionTypeName)
    {
        // Cleared first, so a type with no smart connection counterpart leaves no stale defaults.
        _fieldDefaults.Clear();

        var connectionType = _connectionService.FindSmartConnectionType(connectionTypeName);
        if (connectionType is null)
        {
            return;
        }

        // `ToDictionary` on `Name` throws if the smart type lists a field name twice.
        foreach (var field in connectionType.ConnectionFields
                                            .ToDictionary(x => x.Name, x => x)
                                            .Values)
        {
            _fieldDefaults[field.Name] = new(field.Values, field.DefaultValue);
        }
    }

    /// <summary>
    /// `IsModuleLoaded` and `IsLicenseRequired` are plain auto-properties and raise no change
    /// notification when set here.
    /// </summary>
    private void UpdateLicenseKey()
    {
        var typeName = ConnectionType?.Name;
        if (typeName is null)
        {
            IsLicenseRequired = false;
            LicenseKey = string.Empty;
            return;
        }

        IsModuleLoaded = _connectionService.IsSmartModuleLoaded(typeName);
        // The check is ordinal and case-sensitive: "EvmetoSql" requires a license, while
        // "evmetoSql" does not.
        IsLicenseRequired = typeName.StartsWith("Evmeto", StringComparison.Ordinal);
        LicenseKey = IsLicenseRequired ? _connectionService.GetModuleLicenseKey(Account, typeName) : string.Empty;
    }

    private readonly ReadOnlyObservableCollection<ConnectionFieldViewModelBase> _connectionFieldViewModels;

    private readonly IAutomationConnectionService _connectionService;

    /// <summary>
    /// Source of the field view model pipeline; replaced whenever the connection type changes.
    /// </summary>
    private readonly SourceList<AutomationConnectionFieldDefinition> _connectionFields = new();

    private readonly List<AutomationConnectionType> _connectionTypes = [];

    /// <summary>
    /// Field values keyed by field name; shared by the view models, the save path and the password
    /// check.
    /// </summary>
    private readonly Dictionary<string, string> _fieldValues = [];

    private readonly CompositeDisposable _cleanUp = [];

    private readonly AddOrUpdateConnectionAssetValidator _validator = new();

    /// <summary>
    /// Per-field choice lists and defaults from the smart connection browser, keyed by field name.
    /// </summary>
    private readonly Dictionary<string, (List<string> Values, string DefaultValue)> _fieldDefaults = [];

    private AutomationConnectionType? _connectionType;

    private string _connectionName = string.Empty;

    private string _description = string.Empty;

    private string _errorMessage = string.Empty;

    /// <summary>
    /// Starts false, but the `StartWith(true)` pipeline sets it to true during construction.
    /// </summary>
    private bool _nameUnique;

    private string _licenseKey = string.Empty; 
}
