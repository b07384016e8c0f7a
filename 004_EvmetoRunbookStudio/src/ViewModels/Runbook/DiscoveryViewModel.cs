/*
 * Shows the discovery group of a smart activity: the parent's cascading parameters as property
 * view models, and the tenant connections that match the parent's connection type. The parent's
 * connection name is read once when the view model is built. After that, user changes flow back to
 * the parent, either from picking a connection or from adding one through a dialog. The Update and
 * Reset commands are the parent's own Refresh and Reset commands. Disposing ends both collection
 * subscriptions.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using DynamicData.Binding;
using System.Reactive.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class DiscoveryViewModel : GroupViewModel
{
    private readonly ReadOnlyObservableCollection<ISmartPropertyViewModel> _smartProperties;
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<string> _connections;
    private readonly IDialogService _dialogService;
    private string _connection;

    public DiscoveryViewModel(ISmartActivityViewModel parent, ISmartConnectionService connections, IDialogService dialogService, IMessageService messageService, IViewModelFactory viewModelFactory)
        : base(messageService, "Discovery")
    {
        _dialogService = EnsureArg.IsNotNull(dialogService);
        EnsureArg.IsNotNull(connections);
        EnsureArg.IsNotNull(viewModelFactory);

        EnsureArg.IsNotNull(parent);

        Icon = Glyphs.DiscoveryLarge;
        Connection = parent.ConnectionName;
        ConnectionType = parent.ConnectionType;
        Update = parent.Refresh;
        Reset = parent.Reset;

        Add = ReactiveCommand.Create(OnAddSmartConnection);

        // Only parameters with IsCascading get a property view model. Binding is marshalled to the
        // main thread so the bound collection changes there.
        parent.Parameters
              .Connect(x => x.IsCascading)
              .Transform(x => viewModelFactory.CreateSmartPropertyViewModel(parent, x))
              .ObserveOn(RxSchedulers.MainThreadScheduler)
              .Bind(out _smartProperties)
              .Subscribe()
              .DisposeWith(_cleanUp);

        // Lists the names of tenant connections whose type name equals the parent's connection
        // type, sorted by name ascending, and keeps that list current as the service's connections
        // change.
        connections.TenantConnections
                    .Connect(x => x.ConnectionType == parent.ConnectionType.ConnectionTypeName)
                    .Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
                    .Transform(x => x.Name)
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Bind(out _connections)
                    .Subscribe()
                    .DisposeWith(_cleanUp);

        // Skip(1) drops the value raised on subscription, which is the one just copied from the
        // parent, so the parent is written only on later changes. Null or empty names are never
        // written back.
        this.WhenAnyValue(x => x.Connection)
            .Skip(1)
            .WhereNotNullOrEmpty()
            .BindTo(parent, x => x.ConnectionName);
    }

    public ReactiveCommand<Unit, Unit> Add { get; }

    public string Connection
    {
        get => _connection;
        set => this.RaiseAndSetIfChanged(ref _connection, value);
    }

    public ReadOnlyObservableCollection<string> Connections => _connections;

    public SmartConnectionType ConnectionType { get; }

    public ReactiveCommand<Unit, Unit> Reset { get; }

    public ReadOnlyObservableCollection<ISmartPropertyViewModel> SmartProperties => _smartProperties;

    public ReactiveCommand<Unit, Unit> Update { get; }

    protected override void Dispose(bool disposing)
    {
        // Ends the parameter and connection subscriptions before the base class cleans up.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private void OnAddSmartConnection()
    {
        // Without a connection type the dialog has nothing to filter by, so the command does
        // nothing.
        if (ConnectionType is null)
        {
            return;
        }

        var newConnection = _dialogService.ShowAddSmartConnectionDialog(ConnectionType);
        if (newConnection.HasValue)
        {
            // Setting Connection reaches the parent's ConnectionName through the binding made in
            // the constructor.
            Connection = newConnection.Value.Name;
        }
    }
}
