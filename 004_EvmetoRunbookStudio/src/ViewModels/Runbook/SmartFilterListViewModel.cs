/*
 * Shows a smart activity's filter conditions as a collapsible group. Each of the parent's filter
 * values becomes a child view model, held in SmartFilters on the main thread and disposed when its
 * value is removed. The count of the parent's filters drives IsVisible. The count of its filter
 * values drives FilterCount, the header text and whether the bulk commands are enabled. Adding,
 * removing and removing all are delegated to the parent, and removing all is confirmed first.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class SmartFilterListViewModel : GroupViewModel
{
	private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
	private readonly ObservableAsPropertyHelper<int> _filterCount;
	private readonly ReadOnlyObservableCollection<ISmartFilterViewModel> _filterValues;
	private readonly IViewModelFactory _viewModelFactory;
	private readonly ISmartActivityViewModel _parent;
	private ISmartFilterViewModel? _selectedItem;

	public SmartFilterListViewModel(
		ISmartActivityViewModel parent, 
		IMessageService messageService,
		IViewModelFactory viewModelFactory) 
		: base(messageService, "Filters")
	{
		_parent = Ensure.Any.IsNotNull(parent, nameof(parent));
		_viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

		// Seeds visibility before the count subscription below starts updating it.
		IsVisible = parent.Filters.Count != 0;
		Icon = Glyphs.FilterLarge;

		parent.Filters.Connect()
			.ForAggregation()
			.Count()
			.Select(x => x != 0)
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.BindTo(this, x => x.IsVisible)
			.DisposeWith(_cleanUp);
		
		// DisposeMany disposes each child view model when its filter value leaves the parent or
		// the subscription is torn down.
		parent.FilterValues.Connect()
			.Transform(CreateSmartFilterViewModel)
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Bind(out _filterValues)
			.DisposeMany()
			.Subscribe()
			.DisposeWith(_cleanUp);

		parent.FilterValues.Connect()
			.ForAggregation()
			.Count()
			.ToProperty(this, x => x.FilterCount, out _filterCount)
			.DisposeWith(_cleanUp);

		// For example, three filter values give the header "Filters (3 configured)".
		this.WhenAnyValue(x => x.FilterCount)
			.Select(x => $"Filters ({x} configured)")
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.BindTo(this, x => x.DisplayName);

		Add = ReactiveCommand.Create(() => parent.AddFilterCondition());
			
		// After the parent adds a condition, the last entry of SmartFilters is taken as the new
		// filter, then selected and expanded.
		Add
			.Subscribe(_ =>
		{
			SelectedItem = SmartFilters.Last();
			SelectedItem.IsExpanded = true;
		});

		var hasFilters = this
			.WhenAnyValue(x => x.FilterCount)
			.SelectNotZero();

		CollapseAll = ReactiveCommand.Create(
			execute: OnCollapseAll,
			canExecute: hasFilters);

		ExpandAll = ReactiveCommand.Create(
			execute: OnExpandAll,
			canExecute: hasFilters);

		RemoveAll = ReactiveCommand.Create(
			execute: OnRemoveAll,
			canExecute: hasFilters);

		var hasSelected = this.WhenAnyValue(x => x.SelectedItem)
			.Select(x => x is not null);

		// Enabled only while an item is selected; passes the selected view model's Value to the
		// parent's DeleteFilter.
		Remove = ReactiveCommand.Create(() => { parent.DeleteFilter(SelectedItem!.Value); },
			canExecute: hasSelected);
	}

	public ReactiveCommand<Unit,Unit> Add { get; }

	public ReactiveCommand<Unit, Unit> CollapseAll { get; }

	public ReactiveCommand<Unit, Unit> ExpandAll { get; }

	public int FilterCount => _filterCount.Value;

	public ReactiveCommand<Unit, Unit> Remove { get; }

	public ReactiveCommand<Unit, Unit> RemoveAll { get; }

	public ISmartFilterViewModel? SelectedItem
	{
		get { return _selectedItem; }
		set { this.RaiseAndSetIfChanged(ref _selectedItem, value); }
	}

	public ReadOnlyObservableCollection<ISmartFilterViewModel> SmartFilters => _filterValues;

	protected override void Dispose(bool disposing)
	{
		_cleanUp.Dispose();
		base.Dispose(disposing);
	}

	private ISmartFilterViewModel CreateSmartFilterViewModel(FilterValue filterValue)
	{
		var vm = _viewModelFactory.CreateSmartFilterViewModel(_parent, filterValue);
		// Each new child view model starts with the expansion state the parent reports for this
		// filter value.
		vm.IsExpanded = _parent.IsExpanded(filterValue);

		return vm;
	}

	private void OnCollapseAll()
	{
		// Only the child view models' expansion flags change; the filters themselves are
		// untouched.
		foreach (var filterValue in _filterValues)
			filterValue.IsExpanded = false;
	}

	private void OnExpandAll()
	{
		foreach (var filterValue in _filterValues)
			filterValue.IsExpanded = true;
	}

	private void OnRemoveAll()
	{
		// Filters are deleted only when the user answers Yes.
		var result = this.ShowYesOrNo("Do you really want to remove all filters?");
		if (result == MessageBoxResult.Yes)
			_parent.DeleteAllFilters();
	}
}
