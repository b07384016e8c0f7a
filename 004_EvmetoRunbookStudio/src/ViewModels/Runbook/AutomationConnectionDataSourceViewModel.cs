using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Allows editing Connection Asset Data sources
/// </summary>
/// <seealso cref="DataSourceViewModelBase{T}" />
public sealed class AutomationConnectionDataSourceViewModel : DataSourceViewModelBase<ConnectionAssetDataSource>
{
    private readonly ReadOnlyObservableCollection<string> _connections;
    private readonly CompositeDisposable _cleanUp;

    private static readonly ConnectionAssetDataSourceValidator Validator = new ConnectionAssetDataSourceValidator();

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationConnectionDataSourceViewModel"/> class.
    /// </summary>
    /// <param name="dataSource">Data source.</param>
    /// <param name="connectionType">Connection type</param>
    /// <param name="azureService">Azure service to track automation accounts</param>
    /// <param name="connectionService">Connection service for listing connections</param>
    /// <param name="messageService">Message service.</param>
    public AutomationConnectionDataSourceViewModel(ConnectionAssetDataSource dataSource, string connectionType, IAzureService azureService, IAutomationConnectionService connectionService, IMessageService messageService) : base(dataSource, messageService)
    {
        ArgumentNullException.ThrowIfNull(connectionService);
        ArgumentNullException.ThrowIfNull(azureService);

        // Seeds the editable name from the incoming data source so the picker opens on the current
        // value.
        ConnectionName = DataSource.ConnectionName;
        ConnectionType = connectionType;

        var updateFilterObservable = azureService
            .WhenAnyValue(x => x.ActiveAutomationAccount)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(BuildFilter);

        // Only connections reporting IsAvailable are listed; the filter is rebuilt each time the
        // active account changes, and names are sorted ascending before binding on the UI thread.
        var dropDownListLoader = connectionService
            .Connect(connection => connection.IsAvailable())
            .Filter(updateFilterObservable)
            .Transform(connection => connection.Name)
            .Sort(SortExpressionComparer<string>.Ascending(x => x))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _connections, 25)
            .Subscribe();

        // Skip(1) ignores the initial value set above, so opening the editor does not replace
        // DataSource; later edits are debounced by 250 ms before a new data source is built.
        this.WhenAnyValue(x => x.ConnectionName)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .Select(x => new ConnectionAssetDataSource(x))
            .BindTo(this, x => x.DataSource);

        _cleanUp = new CompositeDisposable(dropDownListLoader);
    }

    /// <summary>
    /// Gets or sets the name of the connection asset.
    /// </summary>
    public string ConnectionName
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Gets list of available connections.
    /// </summary>
    public ReadOnlyObservableCollection<string> Connections => _connections;

    /// <summary>
    /// Gets the type of connection asset. If type is empty then no filtering is applied.
    /// </summary>
    /// <value>
    /// The type of the connection.
    /// </value>
    public string ConnectionType { get; }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // Stops the list subscription before base disposal.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override ValidationResult DoValidate() => Validator.Validate(DataSource);

    /// <summary>
    /// A connection matches only when it belongs to the given account; with no active account,
    /// nothing matches because AccountId is compared with null.
    /// </summary>
    private Func<AutomationConnection, bool> BuildFilter(AutomationAccount? automationAccount)
    {
        // An empty or whitespace ConnectionType accepts every type; otherwise the type name is
        // compared case-insensitively.
        return connection => connection.AccountId == automationAccount?.Id &&
                             (string.IsNullOrWhiteSpace(ConnectionType) ||
                              ConnectionType.Equals(connection.ConnectionType.Name, StringComparison.OrdinalIgnoreCase));
    }
}
