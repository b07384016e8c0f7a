/*
 * Presents the saved smart connections in a dialog. The service's connection stream is published
 * once, counted for ConnectionCount, cached by id, then filtered by tenant, sorted by name and
 * bound to SmartConnections on the main thread. Add, Copy and Update open dialogs, and when one
 * returns a connection, SelectWhenLoaded waits for that id in the cache and selects it. Delete
 * asks for confirmation first. The subscriptions are collected in _cleanUp and released on
 * Dispose.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class SmartConnectionsViewModel : DialogWindowBase
{
	private readonly ReadOnlyObservableCollection<SmartConnection> _smartConnections;
	/// <summary>
	/// Holds at most one pending auto-selection. Assigning a new watcher disposes the previous one,
	/// so only the latest added, copied or updated connection gets selected.
	/// </summary>
	private readonly SerialDisposable _autoSelector = new SerialDisposable();
	private readonly ObservableAsPropertyHelper<int> _connectionCount;
	private readonly IObservableCache<SmartConnection, int> _cache;
	private readonly ISmartConnectionService _connectionService;
	private readonly CompositeDisposable _cleanUp;
	private readonly IDialogService _dialogService;
	private readonly ITenantService _tenantService;
	private SmartConnection? _selectedItem;
	private bool _showActiveOnly;

	public SmartConnectionsViewModel(
		ISmartConnectionService connectionService, 
		IDialogService dialogService, 
		IMessageService messageService, 
		ITenantService tenantService) 
		: base(messageService)
	{
		_connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
		_dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
		_tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));

		// Publish lets the count and the cache share one subscription to the service. Nothing
		// flows until shared.Connect() runs while _cleanUp is built, after both subscribers are
		// attached, so neither misses the initial items.
		var shared = _connectionService.AllConnections
			.Connect()
			.Publish();

		_connectionCount = shared
			.ForAggregation()
			.Count()
			.ToProperty(this, x => x.ConnectionCount, scheduler: RxSchedulers.MainThreadScheduler);

		// A new predicate is produced whenever the active tenant or ShowActiveOnly changes, and
		// Filter re-applies it to the whole cache.
		var filter = this
			.WhenAnyValue(x => x._tenantService.ActiveTenant, x => x.ShowActiveOnly)
			.Select(x => GetConnectionFilter(x.Item1, x.Item2)); 

		_cache = shared.AsObservableCache();
		var loader = _cache.Connect()
			.Filter(filter)
			.Sort(SortExpressionComparer<SmartConnection>.Ascending(x => x.Name))
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Bind(out _smartConnections)
			.Subscribe();

		// Commands to add, copy, update and delete connections
		var hasTenants = Observable.Return(_tenantService.TenantCount != 0);

		// hasTenants is read once at construction, so Add and Import are enabled according to the
		// tenant count at that moment.
		Add = ReactiveCommand.Create(
			execute: OnAddSmartConnection,
			canExecute: hasTenants);

		var hasSelected = this.WhenAnyValue(x => x.SelectedItem).SelectNotNull();

		Update = ReactiveCommand.Create<SmartConnection>(
			execute: OnUpdateSmartConnection,
			canExecute: hasSelected);

		// Exceptions thrown by the dialog or the service during the command are routed to
		// ShowError.
		Update.ThrownExceptions.Subscribe(ShowError);

		Copy = ReactiveCommand.Create<SmartConnection>(
			execute: OnCopySmartConnection,
			canExecute: hasSelected);

		Copy.ThrownExceptions.Subscribe(ShowError);

		Delete = ReactiveCommand.Create<SmartConnection>( 
			execute: OnDeleteSmartConnection,
			canExecute: hasSelected);

		Delete.ThrownExceptions.Subscribe(ShowError);

		// Commands to export and import
		var hasSavedConnections = this.WhenAnyValue(x => x.ConnectionCount)
			.Select(x => x != 0);

		Export = ReactiveCommand.Create(
			execute: _dialogService.ShowExportSmartConnectionsDialog,
			canExecute: hasSavedConnections);
		
		Export.ThrownExceptions.Subscribe(ShowError);

		Import = ReactiveCommand.Create(
			execute: _dialogService.ShowImportSmartConnectionsDialog,
			canExecute: hasTenants);

		Import.ThrownExceptions.Subscribe(ShowError);

		// shared.Connect() starts the published stream at this point, and its disposable stops it.
		// The other entries end the cache, the bound list, the count and any pending
		// auto-selection.
		_cleanUp = new CompositeDisposable 
		{
			_cache,
			loader,
			_connectionCount,
			shared.Connect(),
			_autoSelector
		};
	}

	public ReactiveCommand<Unit, Unit> Add { get; }

	public int ConnectionCount => _connectionCount.Value;

	public ReactiveCommand<SmartConnection, Unit> Copy { get; }

	public ReactiveCommand<SmartConnection,Unit> Delete { get; }

	public ReactiveCommand<Unit, bool?> Export { get; }

	public ReactiveCommand<Unit, bool?> Import { get; }

	public SmartConnection? SelectedItem
	{
		get { return _selectedItem; }
		set { this.RaiseAndSetIfChanged(ref _selectedItem, value); }
	}

	public bool ShowActiveOnly
	{
		get { return _showActiveOnly; }
		set { this.RaiseAndSetIfChanged(ref _showActiveOnly, value); }
	}

	public ReadOnlyObservableCollection<SmartConnection> SmartConnections => _smartConnections;

	public ReactiveCommand<SmartConnection, Unit> Update { get; }

	protected override void Dispose(bool disposing)
	{
		_cleanUp.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// With ShowActiveOnly off, every connection passes. With it on, a connection passes only when
	/// its TenantName equals the active tenant's Name ordinally, so tenant "A" keeps "A" but drops
	/// "a". With no active tenant, the comparison is against null and keeps only connections whose
	/// TenantName is null.
	/// </summary>
	private static Func<SmartConnection, bool> GetConnectionFilter(Tenant? tenant, bool showActiveOnly)
	{
		return c => !showActiveOnly || string.CompareOrdinal(c.TenantName, tenant?.Name) == 0;
	}

	private void OnAddSmartConnection()
	{
		var newConnection = _dialogService.ShowAddSmartConnectionDialog();
		
		// A value means the dialog produced a connection to select; otherwise the selection is
		// left alone.
		if (newConnection.HasValue)
			SelectWhenLoaded(newConnection.Value.Id);
	}

	private void OnCopySmartConnection(SmartConnection connection)
	{
		EnsureArg.IsNotNull(connection, nameof(connection));

		var newConnection = _dialogService.ShowCopySmartConnectionDialog(connection);

		if (newConnection.HasValue)
			SelectWhenLoaded(newConnection.Value.Id);
	}

	private void OnDeleteSmartConnection(SmartConnection connection)
	{
		var message = CommonStrings.ConfirmDeleteAutomationConnection.FormatWith(connection.Name);
		var result = _dialogService.ShowYesOrNo(message);

		// The connection is removed only on an explicit Yes.
		if (result == MessageBoxResult.Yes)
			_connectionService.Remove(connection);
	}

	private void OnUpdateSmartConnection(SmartConnection connection)
	{
		EnsureArg.IsNotNull(connection, nameof(connection));

		var newConnection = _dialogService.ShowUpdateSmartConnectionDialog(connection);

		if (newConnection.HasValue)
			SelectWhenLoaded(newConnection.Value.Id);
	}

	// Select the smart connection with this id after it is loaded into the view model
	private void SelectWhenLoaded(int id)
	{
		// Watch emits once the id is present in the cache, so a connection saved by the dialog is
		// selected as soon as it arrives. Take(1) ends the watch after that first change, and the
		// selection is set on the main thread.
		_autoSelector.Disposable = _cache
			.Watch(id)
			.Take(1)
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Subscribe(change =>
			{
				SelectedItem = change.Current;
			});
	}
}
