/*
 * Builds the Azure root node of the tree. The service's subscriptions become view models in a
 * keyed cache, only the visible ones are kept, they are sorted, and the result is bound on the
 * main thread to Children. Changes to the search text or the three match options are throttled,
 * then sent to every subscription view model, which is expanded when the text is not blank.
 * DisplayName follows the service's sign-in state. Disposing the view model releases the cache,
 * the binding and the name binding through _cleanUp.
 */
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Services;
using System.Reactive;
using System.Reactive.Disposables;
using EnsureThat;
using DynamicData.Binding;
using System.Reactive.Linq;
using Subscription = Evmeto.RunbookStudio.Models.Automation.Subscription;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class CloudViewModel : GroupViewModel
{
    /// <summary>
    /// Holds every subscription view model, whether visible or not. DisposeMany disposes a view
    /// model when its subscription leaves the source or when this cache is disposed.
    /// </summary>
    private readonly IObservableCache<SubscriptionViewModel, string> _subscriptions;
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly CompositeDisposable _cleanUp;
    private ResourceViewModel? _activeItem;
    private bool _matchCase;
    private bool _matchWholeWord;
    private bool _useRegularExpressions;
    private string _searchText = string.Empty;
    private object?[] _selectedDataItems = [];

    public CloudViewModel(IAzureService azureService,
        IDialogService dialogService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(messageService, null!)
    {
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(messageService, nameof(messageService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        AzureService = EnsureArg.IsNotNull(azureService);

        Icon = Glyphs.CloudLarge;

        // Runs Search at once, so clearing takes effect immediately instead of after the 750 ms
        // throttle.
        ClearSearchText = ReactiveCommand.Create(() =>
        {
            SearchText = string.Empty;
            Search();
        });

        // Selecting an item that implements IHasTaskScreen opens its task screen. Null and any
        // other item are filtered out here.
        this.WhenAnyValue(vm => vm.ActiveItem)
            .Where(x => x is IHasTaskScreen)
            .Subscribe(x =>
            {
                x?.ShowTaskScreen();
            });

        _subscriptions = AzureService.Subscriptions.Connect()
            .Transform(subscription => viewModelFactory.SubscriptionViewModel(this, subscription))
            .DisposeMany()
            .AsObservableCache();

        // AutoRefresh re-runs the filter whenever a subscription's IsVisible changes, so hiding or
        // showing a subscription updates Children without rebuilding the cache.
        IObservableCache<SubscriptionViewModel, string> filterCache = _subscriptions.Connect()
            .AutoRefresh(x => x.IsVisible)
            .Filter(x => x.IsVisible)
            .AsObservableCache();

        _subscriptions.Connect().WhenPropertyChanged(x => x.IsEnabled, true)
            .Select(_ => Unit.Default);

        // Enabled subscriptions sort before disabled ones and then by name, so an enabled "B"
        // comes before a disabled "A". The collection is marshalled to the main thread before Bind
        // because the UI reads it.
        IDisposable subscriptionLoader = filterCache.Connect()
            .Transform(x => (ResourceViewModel)x)
            .Sort(SortExpressionComparer<ResourceViewModel>.Descending(x => x.IsEnabled).ThenByAscending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _visible).Subscribe();

        // Any later change to IsSignedIn switches the label between the online and offline text.
        var dataContextNotifier = this
            .WhenAnyValue(x => x.AzureService.IsSignedIn)
            .Select(x => x ? "Azure (Online)" : "Azure (Offline)")
            .BindTo(this, x => x.DisplayName);

        // Skip(1) drops the first emission, the current values WhenAnyValue
        // publishes on subscribe. The throttle runs one search 750 ms after the last keystroke or
        // option toggle, not one per change.
        this.WhenAnyValue(x => x.SearchText, x => x.MatchCase, x => x.MatchWholeWord, x => x.UseRegularExpressions)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(750), RxSchedulers.TaskpoolScheduler)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Search());

        // Disposing _subscriptions also disposes each subscription view model through DisposeMany.
        _cleanUp = new CompositeDisposable(_subscriptions, subscriptionLoader, dataContextNotifier);
    }

    public ResourceViewModel? ActiveItem
    {
        get => _activeItem;
        set => this.RaiseAndSetIfChanged(ref _activeItem, value);
    }

    public IAzureService AzureService { get; }
    public ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;
    public ReactiveCommand<Unit, Unit> ClearSearchText { get; }

    public bool MatchCase
    {
        get => _matchCase;
        set => this.RaiseAndSetIfChanged(ref _matchCase, value);
    }

    public bool MatchWholeWord
    {
        get => _matchWholeWord;
        set => this.RaiseAndSetIfChanged(ref _matchWholeWord, value);
    }

    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    public object?[] SelectedDataItems
    {
        get => _selectedDataItems;
        set => this.RaiseAndSetIfChanged(ref _selectedDataItems, value);
    }

    public bool UseRegularExpressions
    {
        get => _useRegularExpressions;
        set => this.RaiseAndSetIfChanged(ref _useRegularExpressions, value);
    }

    /// <summary>
    /// Setting ActiveItem as well as the selection also fires the task-screen subscription set up
    /// in the constructor.
    /// </summary>
    public void SelectItem(ResourceViewModel item)
    {
        SelectedDataItems = [item];
        ActiveItem = item;
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Each enabled option adds its own flag, so MatchCase together with UseRegularExpressions
    /// gives MatchCase | UseRegex.
    /// </summary>
    private TextSearchOptions GetTextSearchOptions()
    {
        var options = TextSearchOptions.None;

        if (MatchCase)
        {
            options |= TextSearchOptions.MatchCase;
        }

        if (MatchWholeWord)
        {
            options |= TextSearchOptions.MatchWholeWord;
        }

        if (UseRegularExpressions)
        {
            options |= TextSearchOptions.UseRegex;
        }

        return options;
    }
    /// <summary>
    /// Every subscription is searched, including those currently filtered out of Children.
    /// Whitespace-only text is still passed on, but it does not expand anything.
    /// </summary>
    private void Search()
    {
        var searchOptions = GetTextSearchOptions();
        var hasSearchText = !string.IsNullOrWhiteSpace(SearchText);

        foreach (var item in _subscriptions.Items)
        {
            item.Search(SearchText, searchOptions);
            if (hasSearchText)
            {
                item.Expand();
            }
        }
    }
}
