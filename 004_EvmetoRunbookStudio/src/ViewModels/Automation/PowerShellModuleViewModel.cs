/*
 * Builds the filtered list of command nodes under one PowerShell module. Command names flow
 * through a sorted source list into per-command view models keyed by name, then through a filter
 * driven by the search subject, and finally onto the UI thread into Children. Search pushes a new
 * predicate into that subject, and a throttled count of matching commands decides whether the
 * module stays visible and expanded while a search is active. Dispose tears down every stage
 * together.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class PowerShellModuleViewModel : ResourceViewModel, IDisposable
{
    /// <summary>
    /// Each value replaces the filter predicate for the command cache; the latest predicate wins.
    /// </summary>
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new();
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _commands;

    private readonly CompositeDisposable _cleanUp;
    private readonly PowerShellModule _module;
    private bool _isSearching;

    public PowerShellModuleViewModel(PowerShellModule module, IMessageService messageService, IViewModelFactory viewModelFactory) : base(module.Name, messageService)
    {
        _module = Ensure.Any.IsNotNull(module, nameof(module));
        Ensure.Any.IsNotNull(viewModelFactory);

        SourceList<string> commandNames = new();
        commandNames.AddRange(module.Commands);

        IObservableCache<PowerShellCommandViewModel, string> sourceCache = commandNames.Connect()
                                                               .Sort(SortExpressionComparer<string>.Ascending(x => x), SortOptions.None, null, null, 50)
                                                               .Transform(commandName => viewModelFactory.PowerShellCommandViewModel(module, commandName))
                                                               .AddKey(command => command.Name)
                                                               .DisposeMany()
                                                               .AsObservableCache();

        IObservableCache<ResourceViewModel, string> cache = sourceCache.Connect()
                                                                       .Filter(_searchObservable)
                                                                       .Transform(x => (ResourceViewModel)x)
                                                                       .AsObservableCache();

        IDisposable bindingDisposable = cache.Connect()
                                             .ObserveOn(RxSchedulers.MainThreadScheduler)
                                             .Bind(out _commands)
                                             .Subscribe();

        // CombineLatest emits only after both IsSearching and the throttled count have produced a
        // value, and the 500 ms throttle lets a burst of filter changes settle before visibility
        // flips.
        IDisposable visibility = this.WhenAnyValue(x => x.IsSearching)
                                     .CombineLatest(cache.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)), (searching, resultCount) => (searching, resultsAvailable: resultCount > 0))
                                     .ObserveOn(RxSchedulers.MainThreadScheduler)
                                     .Subscribe(x =>
                                     {
                                         if (x.searching)
                                         {
                                             // While searching, a module with no matching commands
                                             // is hidden and collapsed; one with matches is shown
                                             // and expanded.
                                             IsExpanded = IsVisible = x.resultsAvailable;
                                         }
                                         else
                                         {
                                             // Clearing the search shows the module again but
                                             // leaves its expansion as it was.
                                             IsVisible = true;
                                         }
                                     });

        // Seeds the filter with a match-all predicate so every command is listed before the first
        // search; it comes after the pipeline is built because a Subject does not replay values to
        // later subscribers.
        _searchObservable.OnNext(_ => true);
        _cleanUp = new(commandNames, sourceCache, bindingDisposable, cache, visibility, _searchObservable);
    }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _commands;
    public string Path => _module.Path;
    public string Version => _module.Version;

    public override void Search(string searchText, TextSearchOptions options)
    {
        IsSearching = !string.IsNullOrEmpty(searchText);
        _searchObservable.OnNext(command => command.Name.IsMatch(searchText, options));
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
