/*
 * Presents the smart PowerShell modules as a tree node whose children are the visible module view
 * models, sorted by name. Modules from the module service become view models in a source cache. A
 * filtered cache keeps those whose IsVisible is true, and the sorted result is bound to Children
 * on the main thread. Search passes the text to every module and sets IsSearching; that flag and
 * the throttled count of visible modules decide whether this node is shown and expanded. Dispose
 * tears down the caches and subscriptions listed in _cleanUp.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using Unit = System.Reactive.Unit;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public sealed class SmartCmdletsViewModel : ResourceViewModel, IDisposable
	{
		private readonly DynamicData.IObservableCache<PowerShellModuleViewModel, string> _sourceCache;
		private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<ResourceViewModel> _visible;

		private readonly CompositeDisposable _cleanUp;
		private bool _isSearching;

		public SmartCmdletsViewModel(IModulesService moduleService, IMessageService messageService, IViewModelFactory viewModelFactory)
			: base("SMART MODULES", messageService)
		{
			EnsureThat.EnsureArg.IsNotNull(moduleService, nameof(moduleService));
			EnsureThat.EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));
			CollapseAll = ReactiveCommand.Create(Collapse);

			// Each module becomes a PowerShellModuleViewModel, and DisposeMany disposes a view
			// model when its module leaves the cache, so this class owns those view models.
			_sourceCache = moduleService.SmartModules
			                            .Connect()
			                            .Transform(viewModelFactory.PowerShellModuleViewModel)
			                            .DisposeMany()
			                            .AsObservableCache();

			// AutoRefresh re-runs the filter whenever a module's IsVisible changes, for example
			// after Search, not only when modules are added or removed.
			var filteredCache = _sourceCache.Connect()
			                                 .AutoRefresh(x => x.IsVisible)
			                                 .Filter(x => x.IsVisible)
			                                 .Transform(x => (ResourceViewModel)x)
			                                 .AsObservableCache();

			// The 25 passed to Bind is the reset threshold: a change set larger than that resets
			// the bound collection instead of applying each change.
			var bindingSubscription = filteredCache.Connect()
			                             .Sort(SortExpressionComparer<ResourceViewModel>
			                                   .Ascending(x => x.Name), SortOptimisations.None)
			                             .ObserveOn(RxSchedulers.MainThreadScheduler)
			                             .Bind(out _visible, 25)
			                             .Subscribe();

			// CombineLatest emits only once both IsSearching and the 500 ms throttled count have
			// produced a value. While searching, the node is shown and expanded only if a module
			// is still visible. Otherwise it is always shown and its expansion is left alone.
			var visibilitySubscription = this.WhenAnyValue(x => x.IsSearching)
			                   .CombineLatest(filteredCache.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)), (x, y) => (x, y != 0))
			                   .ObserveOn(RxSchedulers.MainThreadScheduler)
			                   .Subscribe(x =>
			                   {
				                   if (x.x)
				                   {
					                   IsExpanded = IsVisible = x.Item2;
				                   }
				                   else
				                   {
					                   IsVisible = true;
				                   }
			                   });


			_cleanUp = new CompositeDisposable(_sourceCache, filteredCache, bindingSubscription, visibilitySubscription);
		}

		public bool IsSearching
		{
			get => _isSearching;
			set => this.RaiseAndSetIfChanged(ref _isSearching, value);
		}

		public override System.Collections.ObjectModel.ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

		public ReactiveCommand<Unit, Unit> CollapseAll { get; }

		/// <summary>
		/// Walks the source cache rather than Children, so hidden modules are collapsed too.
		/// </summary>
		public override void Collapse()
		{
			IsExpanded = false;
			foreach (var item in _sourceCache.Items)
			{
				item.IsExpanded = false;
			}
		}

		public override void Search(string searchText, Shared.Extensions.TextSearchOptions options)
		{
			// Null or empty text ends search mode, but every module still receives that text.
			IsSearching = !string.IsNullOrEmpty(searchText);

			foreach (var item in _sourceCache.Items)
			{
				item.Search(searchText, options);
			}
		}

		public void Dispose()
		{
			_cleanUp.Dispose();
		}
	}
}
