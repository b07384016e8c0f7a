/*
 * Tree node that lists the user's favorite activities and filters them by search. Favorites from
 * the service become view models, pass through a filter whose predicate is replaced on each
 * search, and are bound to Children on the main thread. A second subscription combines the
 * searching flag with the throttled count of matching items to decide whether the node is shown
 * and expanded.
 */
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Services;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using EnsureThat;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class FavoriteActivitiesViewModel : ResourceViewModel, IDisposable
{
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable;
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly CompositeDisposable _cleanUp;
    private bool _isSearching;

    public FavoriteActivitiesViewModel(IFavoritesService favouritesService,
       IMessageService messageService,
       IViewModelFactory viewModelFactory)
        : base("FAVORITES", messageService)
    {
        _searchObservable = new Subject<Func<ResourceViewModel, bool>>();
        EnsureArg.IsNotNull(favouritesService);

        var objCache = favouritesService.Connect()
            .Transform(x => (ResourceViewModel)viewModelFactory.FavoriteActivityViewModel(x))
            .DisposeMany()
            .AsObservableCache();

        var visibleObs = objCache.Connect()
            .Filter(_searchObservable)
            .Transform(x => (ResourceViewModel)x)
            .AsObservableCache();

        IDisposable visibleLoader = visibleObs.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _visible).Subscribe();

        // While a search is active, the node is shown and expanded only if at least one favorite
        // matches. With no search it is always shown and its expansion is left as it was. The
        // count is throttled by 500 ms, so a burst of changes gives one update.
        IDisposable searchSubscription = this
            .WhenAnyValue(x => x.IsSearching)
            .CombineLatest(visibleObs.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)))
            .Select(x => (isSearching: x.First, hasItems: x.Second > 0))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
            {
                if (x.isSearching)
                {
                    IsExpanded = IsVisible = x.hasItems;
                }
                else
                {
                    IsVisible = true;
                }
            });

        // Pushes a match-all predicate so all favorites are shown before any search runs.
        _searchObservable.OnNext(_ => true);
        _cleanUp = new CompositeDisposable(objCache, visibleLoader, visibleObs, searchSubscription, _searchObservable);
    }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public override void Search(string searchText, TextSearchOptions options)
    {
        // An empty text clears the searching state, but a predicate is still pushed, so the
        // visible items depend on how IsMatch treats empty text.
        IsSearching = !string.IsNullOrEmpty(searchText);
        _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
    }

    /// <summary>
    /// Releases the caches, the binding, the search subscription and the subject.
    /// </summary>
    public void Dispose() => _cleanUp.Dispose();
}
