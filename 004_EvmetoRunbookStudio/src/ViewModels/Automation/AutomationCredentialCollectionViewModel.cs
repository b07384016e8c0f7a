/*
 * Shows an automation account's credentials as one tree node whose children are live view models.
 * The credential service's stream is narrowed to this account's available credentials, and each
 * credential is wrapped in an AutomationCredentialViewModel keyed by name. That cache feeds three
 * pipelines: a search-filtered, name-sorted list bound as Children; a visibility rule that
 * combines IsSearching with the filtered count; and a roll-up of the children's sync states into
 * this node's SyncStatus. Search pushes a new predicate into a subject, and the filter
 * re-evaluates with it. Every cache and subscription created in the constructor is released
 * together by Dispose.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class AutomationCredentialCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
{
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly IAutomationCredentialService _credentialService;
    private readonly IViewModelFactory _viewModelFactory;
    private readonly CompositeDisposable _cleanUp;
    private readonly IDialogService _dialogService;
    private readonly AutomationAccount _account;

    private bool _isSearching;
    /// <summary>
    /// Holds the current filter predicate; each OnNext replaces the predicate that the filtered
    /// cache applies.
    /// </summary>
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new Subject<Func<ResourceViewModel, bool>>();

    public AutomationCredentialCollectionViewModel(
        AutomationAccount account,
        IAutomationCredentialService credentialService,
        IDocumentManager documentManager,
        IDialogService dialogService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory) : base("Credentials", messageService)
    {
        _credentialService = EnsureThat.Ensure.Any.IsNotNull(credentialService);
        _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
        _account = EnsureThat.Ensure.Any.IsNotNull(account);

        Create = ReactiveCommand.Create(OnCreate);

        // DisposeMany disposes each child view model when it leaves the cache, so children never
        // outlive their entries; re-keying by Name gives the later pipelines display-name keys.
        IObservableCache<AutomationCredentialViewModel, string> sourceCache = credentialService
            .Connect(i => i.AccountId == account.Id && i.IsAvailable())
            .Transform(c => new AutomationCredentialViewModel(c, credentialService, documentManager, dialogService, messageService, viewModelFactory))
            .ChangeKey(x => x.Name)
            .DisposeMany()
            .AsObservableCache();

        IObservableCache<ResourceViewModel, string> resourceViewModels = sourceCache
            .Connect()
            .Filter(_searchObservable)
            .Transform(x => x as ResourceViewModel)
            .AsObservableCache();

        // Sorting happens before ObserveOn so that only the final collection changes are
        // marshalled to the UI thread, where the bound ObservableCollection must be modified.
        IDisposable? bind = resourceViewModels
            .Connect()
            .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _visible)
            .Subscribe();

        // The count is throttled by 500 ms so a burst of filter changes settles before visibility
        // is decided.
        IDisposable searchSubscription = this.WhenAnyValue(x => x.IsSearching)
            .CombineLatest(resourceViewModels.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)),
                (searching, count) => new
                {
                    Searching = searching,
                    NotEmpty = count != 0
                })
            .Select(x => new
            {
                x.Searching,
                notEmpty = x.NotEmpty
            })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
            {
                // While searching, the node hides and collapses when nothing matches and shows
                // expanded when there are matches, for example 3 matches gives IsVisible and
                // IsExpanded true; outside a search it stays visible and IsExpanded is left as it
                // was.
                if (x.Searching)
                {
                    IsExpanded = IsVisible = x.notEmpty;
                }
                else
                {
                    IsVisible = true;
                }
            });

        // AutoRefresh re-emits whenever a child's SyncStatus changes, and ToCollection hands the
        // whole current set to ResourceStatus, so the node's status reflects all children after a
        // 500 ms quiet period.
        IDisposable subs = sourceCache
            .Connect()
            .AutoRefresh(x => x.SyncStatus)
            .ToCollection()
            .Throttle(TimeSpan.FromMilliseconds(500))
            .Select(x => x.ResourceStatus())
            .ObserveOnMainThread()
            .BindTo(this, x => x.SyncStatus);

        // Seeds an accept-all predicate so every credential is listed until Search supplies
        // another.
        _searchObservable.OnNext(_ => true);

        _cleanUp = new CompositeDisposable(sourceCache, resourceViewModels, bind, searchSubscription, subs);
    }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

    public ReactiveCommand<Unit, Unit> Create { get; }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    public override void Search(string? searchText, TextSearchOptions options)
    {
        // An empty or null search text counts as not searching, which restores normal visibility
        // in the subscription above.
        IsSearching = !string.IsNullOrEmpty(searchText);
        _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
    }

    private void OnCreate()
    {
        using AddOrUpdateAutomationCredentialViewModel dialog = _viewModelFactory.AddOrUpdateAutomationCredentialViewModel(_account);
        // The dialog view model is disposed as soon as ShowDialog returns.
        _dialogService.ShowDialog(dialog);
    }

    private void ShowUpdateDialog(AutomationCredential credential)
    {
        using AddOrUpdateAutomationCredentialViewModel dialog = _viewModelFactory.AddOrUpdateAutomationCredentialViewModel(credential);
        _dialogService.ShowDialog(dialog);
    }
}
