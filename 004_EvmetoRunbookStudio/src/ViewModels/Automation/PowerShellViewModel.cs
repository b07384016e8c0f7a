/*
 * Builds the top-level MODULES node: each module from the modules service becomes a module view
 * model, and only modules whose IsVisible is true are sorted by name and bound to Children on the
 * UI thread. Search sets this node's searching flag and forwards the text to every module, whose
 * own visibility then feeds back through the filter. Collapse folds this node and all modules, and
 * Dispose tears down the pipeline.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class PowerShellViewModel : ResourceViewModel, IDisposable
{
    private readonly IObservableCache<PowerShellModuleViewModel, string> _sourceCache;
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly CompositeDisposable _cleanUp;

    private bool _isSearching;

    public PowerShellViewModel(IModulesService moduleService, IMessageService messageService, IViewModelFactory viewModelFactory) : base("MODULES", messageService)
    {
        Ensure.Any.IsNotNull(moduleService);
        Ensure.Any.IsNotNull(viewModelFactory);

        CollapseAll = ReactiveCommand.Create(Collapse);
        _sourceCache = moduleService.DumbModules
                                    .Connect()
                                    .Transform(viewModelFactory.PowerShellModuleViewModel)
                                    .DisposeMany()
                                    .AsObservableCache();

        IObservableCache<ResourceViewModel, string> cache = _sourceCache.Connect()
                                                                        .AutoRefresh(x => x.IsVisible)
                                                                        .Filter(x => x.IsVisible)
                                                                        .Transform(x => (ResourceViewModel)x)
                                                                        .AsObservableCache();

        IDisposable bindingDisposable = cache.Connect()
                                            .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name), SortOptimisations.None, 100)
                                            .ObserveOn(RxSchedulers.MainThreadScheduler)
                                            .Bind(out _visible)
                                            .Subscribe();

        IDisposable visibility = this.WhenAnyValue(x => x.IsSearching)
             .CombineLatest(cache.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)), (searching, resultCount) => (searching, resultsAvailable: resultCount > 0))
             .ObserveOn(RxSchedulers.MainThreadScheduler)
             .Subscribe(x =>
             {
                 if (x.searching)
                 {
                     IsExpanded = IsVisible = x.resultsAvailable;
                 }
                 else
                 {
                     IsVisible = true;
                 }
             });

        _cleanUp = new(_sourceCache, cache, bindingDisposable, visibility);
    }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;
    public ReactiveCommand<Unit, Unit> CollapseAll { get; }

    public override void Collapse()
    {
        IsExpanded = false;
        // Walks the unfiltered source cache, so modules hidden by a search are collapsed too.
        foreach (PowerShellModuleViewModel module in _sourceCache.Items)
        {
            module.IsExpanded = false;
        }
    }

    public override void Search(string searchText, TextSearchOptions options)
    {
        IsSearching = !string.IsNullOrEmpty(searchText);

        // Every module gets the search, including hidden ones, so a module that had no matches can
        // reappear when the text changes.
        foreach (PowerShellModuleViewModel item in _sourceCache.Items)
        {
            item.Search(searchText, options);
        }
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
