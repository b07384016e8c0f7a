using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentResults;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Provides a ViewModel for selecting a <see cref="SmartConnection" />, once it's been deleted
/// </summary>
public class ResolveSmartConnectionViewModel : SaveDialogWindowBase
{
    static readonly Validator TheValidator = new();

    readonly ISmartConnectionService _connectionService;
    readonly ISmartActivityViewModel _activity;
    private readonly IDialogService _dialogService;
    readonly IDisposable _cleanUp;
    readonly ReadOnlyObservableCollection<SmartConnection> _smartConnections;

    SmartConnection? _selectedItem;
    bool _updateAllActivities;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResolveSmartConnectionViewModel" /> class.
    /// </summary>
    public ResolveSmartConnectionViewModel(ISmartActivityViewModel activity, ISmartConnectionService connectionService, IDialogService dialogService, IMessageService messageService)
        : base(messageService)
    {
        _connectionService = Ensure.Any.IsNotNull(connectionService);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _activity = Ensure.Any.IsNotNull(activity);

        ConnectionTypeName = _activity.ConnectionTypeName;
        MissingConnectionName = _activity.ConnectionName;
        // Names that parse as a GUID mark a legacy connection.
        IsLegacyConnection = Guid.TryParse(MissingConnectionName, out _);

        // Lists only connections whose type matches the activity, ignoring case, sorted by name
        // and bound on the main thread so the view can show the collection.
        _cleanUp = _connectionService.TenantConnections
            .Connect(x => x.ConnectionType.EqualsIgnoreCase(_activity.ConnectionTypeName))
            .Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _smartConnections)
            .Subscribe();

        // Editing is possible only while a connection is selected.
        var canEdit = this.WhenAny(x => x.SelectedItem, x => x.Value is not null);

        NewConnection = ReactiveCommand.Create(ShowAddSmartConnectionDialog);
        EditConnection = ReactiveCommand.Create(ShowUpdateSmartConnectionDialog, canEdit);
        Import = ReactiveCommand.Create<bool?>(dialogService.ShowImportSmartConnectionsDialog);

        // Raised once up front so that bindings and canEdit read the starting null selection.
        this.RaisePropertyChanged(nameof(SelectedItem));

        // Set straight away so the dialog opens already showing that a selection is needed.
        ValidationResult = TheValidator.Validate(this);
    }

    /// <summary>
    /// Gets the name of the activity.
    /// </summary>
    /// <value>The name of the activity.</value>
    public string ActivityName => _activity.Name;

    /// <summary>
    /// Gets the tenant connection name.
    /// </summary>
    /// <value>The name of the connection.</value>
    public string? ConnectionName => SelectedItem?.Name ?? string.Empty;

    /// <summary>
    /// Gets the connection types that are supported by the activity.
    /// </summary>
    /// <value>The name of the type of the connection.</value>
    public string ConnectionTypeName { get; }

    /// <summary>
    /// Gets the edit connection command.
    /// </summary>
    /// <value>The edit connection.</value>
    public ReactiveCommand<Unit, Unit> EditConnection { get; }

    /// <summary>
    /// Gets the import command.
    /// </summary>
    /// <value>The import.</value>
    public ICommand Import { get; }

    /// <summary>
    /// Gets a value indicating whether this is a legacy connection (without an ID). Review after the connection is resolved.
    /// </summary>
    /// <value><c>True</c> if this instance is legacy connection; otherwise, <c>false</c>.</value>
    public bool IsLegacyConnection { get; }

    /// <summary>
    /// Gets the ID of the connection that is missing.
    /// </summary>
    /// <value>The missing connection ID.</value>
    public string? MissingConnectionName { get; }

    /// <summary>
    /// Gets the add connection command.
    /// </summary>
    /// <value>The new connection.</value>
    public ReactiveCommand<Unit, Unit> NewConnection { get; }

    /// <summary>
    /// Gets or sets the tenant connection that's been selected.
    /// </summary>
    /// <value>The tenant connection.</value>
    public SmartConnection? SelectedItem { get => _selectedItem; set => this.RaiseAndSetIfChanged(ref _selectedItem, value); }

    /// <summary>
    /// Gets the list of tenant connections.
    /// </summary>
    /// <value>The tenant connections.</value>
    public ReadOnlyObservableCollection<SmartConnection> SmartConnections => _smartConnections;

    /// <summary>
    /// Gets or sets a value indicating whether all activities that reference this connection should be updated.
    /// </summary>
    /// <value><c>True</c> if all activities should be updated; otherwise, <c>false</c>.</value>
    public bool UpdateAllActivities { get => _updateAllActivities; set => this.RaiseAndSetIfChanged(ref _updateAllActivities, value); }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override Task DoSave()
    {
        // With nothing selected, the save is reported as cancelled and no activity is changed.
        if (SelectedItem is null)
        {
            Result = Result.Fail(SaveCancelled.Instance);
            return Task.CompletedTask;
        }

        _activity.ConnectionName = SelectedItem.Name;

        // Siblings are matched on the old missing name and the connection type, both compared
        // ordinally, unlike the case-insensitive type filter used for the list.
        if (UpdateAllActivities)
        {
            var siblings = _activity.Runbook.Activities
                .OfType<ISmartActivityViewModel>()
                .Where(x => x != _activity &&
                            ConnectionTypeName.Equals(x.ConnectionTypeName, StringComparison.Ordinal) &&
                            MissingConnectionName.Equals(x.ConnectionName, StringComparison.Ordinal));

            foreach (var sibling in siblings)
                sibling.ConnectionName = SelectedItem.Name;
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task<ValidationResult> DoValidate()
    {
        return await TheValidator.ValidateAsync(this);
    }

    private RunbookStudioException ConnectionTypeNotFoundException() =>
        new RunbookStudioException($"The connection type type '{ConnectionTypeName}' could not be found.");

    private void ShowAddSmartConnectionDialog()
    {
        // Throws when the service has no such type, so the dialog is never opened without one.
        var connectionType = _connectionService.GetConnectionType(ConnectionTypeName)
            ?? throw ConnectionTypeNotFoundException();

        var result = _dialogService.ShowAddSmartConnectionDialog(connectionType);
        // An empty result means the dialog was dismissed and the selection stays as it was.
        if (result.HasValue)
        {
            SelectedItem = result.Value;
        }
    }

    private void ShowUpdateSmartConnectionDialog()
    {
        if (SelectedItem is null)
        {
            return;
        }

        var result = _dialogService.ShowUpdateSmartConnectionDialog(SelectedItem);

        // The edited connection replaces the selection so the name that gets saved is current.
        if (result.HasValue)
        {
            SelectedItem = result.Value;
        }
    }

    /// <summary>
    /// Saving needs a selected connection; this same rule also sets the first ValidationResult in
    /// the constructor.
    /// </summary>
    public sealed class Validator : AbstractValidator<ResolveSmartConnectionViewModel>
    {
        public Validator()
        {
            RuleFor(x => x.SelectedItem)
                .NotNull();
        }
    }
}
