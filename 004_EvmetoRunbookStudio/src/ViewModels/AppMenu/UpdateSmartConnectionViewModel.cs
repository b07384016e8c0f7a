/*
 * Runs the edit dialog for an existing smart connection. It copies name, tenant, description and
 * type and looks up the connection type, throwing if the type is unknown. Each field definition
 * becomes a field view model seeded from the connection's stored values. The field view models are
 * bound for the UI, and any value change is written straight into the connection's Values
 * dictionary, before any save. DoSave stamps the modified time and description, passes the
 * connection to the service and exposes it through Value. Validation failures are sent to
 * individual fields by matching their CustomState to field names.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class UpdateSmartConnectionViewModel : SaveDialogWindowBase, IDialogViewModel<SmartConnection>
{
    /// <summary>
    /// Static, so one validator instance serves every dialog.
    /// </summary>
    private static readonly IValidator<UpdateSmartConnectionViewModel> Validator = new UpdateSmartConnectionValidator();

    private readonly SourceList<SmartConnectionFieldDefinition> _connectionFields = new();
    private readonly ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> _connectionFieldViewModels;
    private readonly CompositeDisposable _cleanUp = new();

    private readonly SmartConnection _smartConnection;
    private readonly ISmartConnectionService _connectionService;

    /// <summary>
    /// Set in the constructor from the connection, so the null-forgiving initial value is never
    /// read.
    /// </summary>
    private string _description = null!;

    public UpdateSmartConnectionViewModel(
        SmartConnection connection,
        ISmartConnectionService connectionService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        _smartConnection = Ensure.Any.IsNotNull(connection);
        _connectionService = EnsureArg.IsNotNull(connectionService);
        Ensure.Any.IsNotNull(viewModelFactory);

        // Stays None until DoSave succeeds, which lets callers tell a saved dialog from a
        // cancelled one.
        Value = Optional<SmartConnection>.None;

        Name = connection.Name;
        TenantName = connection.TenantName;
        Description = connection.Description;
        ConnectionType = connection.ConnectionType;

        // An unknown connection type throws here, so no dialog exists for a connection whose type
        // the service cannot resolve.
        SmartConnectionType connectionType = connectionService.GetConnectionType(ConnectionType)
                                             ?? throw ExceptionFactory.ConnectionTypeNotFoundException(
                                                 ConnectionType);

        // Only definitions that ExcludeLicenseKey lets through get a field, a validation entry and
        // a stored-value write-back.
        _connectionFields.AddRange(connectionType.ConnectionFields.ExcludeLicenseKey());

        // Registers the same names that SetFieldValue later passes to RaisePropertyChanged.
        AddPropertiesForValidation(_connectionFields.Items.Select(x => x.Name));

        // Each field view model starts from GetFieldValue, so a field with no stored entry starts
        // as an empty string.
        IObservableList<SmartConnectionFieldViewModelBase> fields = _connectionFields
                                                                    .Connect()
                                                                    .Transform(x => viewModelFactory.SmartConnectionFieldDefinition(x, GetFieldValue(x.Name)))
                                                                    .AsObservableList()
                                                                    .DisposeWith(_cleanUp);

        fields.Connect()
              .ObserveOnMainThread()
              .Bind(out _connectionFieldViewModels)
              .Subscribe()
              .DisposeWith(_cleanUp);

        // With the initial-value flag false, the starting values are not written back. Only later
        // edits reach SetFieldValue, and a null value is stored as an empty string.
        fields.Connect()
              .WhenPropertyChanged(x => x.Value, false)
              .Subscribe(x => SetFieldValue(x.Sender.Name, x.Value ?? string.Empty))
              .DisposeWith(_cleanUp);
    }

    public ReadOnlyObservableCollection<SmartConnectionFieldViewModelBase> ConnectionFields =>
        _connectionFieldViewModels;

    public string ConnectionType { get; }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public string Name { get; }

    public string TenantName { get; }

    public string GetFieldValue(string name)
    {
        return _smartConnection.Values.TryGetValue(name, out string? value)
            ? value
            : string.Empty;
    }

    /// <summary>
    /// Raises a change under the field's own name, then writes the value into the connection's
    /// dictionary, adding the key when it is absent.
    /// </summary>
    public void SetFieldValue(string name, string value)
    {
        this.RaisePropertyChanged(name);
        _smartConnection.Values[name] = value;
    }

    public Optional<SmartConnection> Value { get; private set; }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. The timestamp is taken in UTC.
    /// </summary>
    protected override Task DoSave()
    {
        // Update modified time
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
        // Keeps only failures whose CustomState is a non-empty string and groups them by it. The
        // dictionary key type is object, but lookup by a string name still works because string
        // overrides Equals and GetHashCode.
        Dictionary<object, List<ValidationFailure>> stateMappedFailures = ValidationResult.Errors
                                                                                         .Where(x => x.CustomState is string { } s &&
                                                                                                     s.IsNotNullOrEmpty())
                                                                                         .GroupBy(x => x.CustomState)
                                                                                         .ToDictionary(x => x.Key,
                                                                                             x => x.ToList());

        foreach (SmartConnectionFieldViewModelBase property in ConnectionFields)
        {
            // For example, two failures tagged "Endpoint" give the field named "Endpoint" a result
            // holding both. Every field with no match gets a fresh, empty, valid result, which
            // also clears earlier errors.
            property.ValidationResult = stateMappedFailures.TryGetValue(property.Name, out List<ValidationFailure>? failures)
                ? new ValidationResult(failures)
                : new ValidationResult();
        }
    }
}
