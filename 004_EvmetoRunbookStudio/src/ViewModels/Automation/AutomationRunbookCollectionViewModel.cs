/*
 * Builds the Runbooks tree node for one automation account as a searchable, sorted list of child
 * runbook view models. Runbooks from the service are kept only if they belong to this account and
 * pass IsAvailable, then wrapped in view models keyed by name, filtered by the current search
 * predicate, sorted, and bound to Children on the main thread. While a search is active, the
 * node's visibility and expansion follow whether any child matches. Its SyncStatus is recomputed
 * from the children's statuses. Dispose tears down every pipeline and any pending selection watch
 * together.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class AutomationRunbookCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
{
    /// <summary>
    /// Supplies the predicate that the Filter stage applies. Each new predicate re-filters the
    /// whole cache; the constructor seeds it with a match-all predicate.
    /// </summary>
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new();

    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;

    /// <summary>
    /// Assigning a new watch disposes the previous one, so only the most recently published runbook
    /// gets selected.
    /// </summary>
    private readonly SerialDisposable _runbookSelector = new();

    private readonly IAutomationRunbookService _runbookService;
    private readonly IDialogService _dialogService;
    private readonly CompositeDisposable _cleanUp;
    private readonly AutomationAccount _account;
    private readonly SubscriptionViewModel _parent;

    private readonly IObservableCache<AutomationRunbookViewModel, string> _transformed;

    public AutomationRunbookCollectionViewModel(SubscriptionViewModel parent, AutomationAccount account, IAutomationRunbookService runbookService, IAzureService azureService, IDocumentManager documentManager, IDialogService dialogService, IMessageService messageService, IViewModelFactory viewModelFactory) : base("Runbooks",
        messageService)
    {
        _runbookService = Ensure.Any.IsNotNull(runbookService);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _account = Ensure.Any.IsNotNull(account);
        _parent = Ensure.Any.IsNotNull(parent);

        // Re-keying by Name lets SelectWhenLoaded watch a runbook by its name; DisposeMany
        // disposes each child view model when it leaves the cache.
        _transformed = runbookService
                       .Connect(r => r.AccountId == account.Id && r.IsAvailable())
                       .Transform(rb => new AutomationRunbookViewModel(this, rb, azureService, runbookService, dialogService, documentManager, messageService, viewModelFactory))
                       .ChangeKey(x => x.Name)
                       .DisposeMany()
                       .AsObservableCache();

        var filter = _transformed
                     .Connect()
                     .Filter(_searchObservable)
                     .Transform(x => (ResourceViewModel) x)
                     .AsObservableCache();

        // The bound collection is read by the UI, so changes are marshalled to the main thread
        // before Bind updates it.
        var visibleBinding = filter
                             .Connect()
                             .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name))
                             .ObserveOn(RxSchedulers.MainThreadScheduler)
                             .Bind(out _visible)
                             .Subscribe();

        // Only the last count within a 500 ms burst of changes is passed on.
        var filteredEmpty = filter.CountChanged
                                  .Throttle(TimeSpan.FromMilliseconds(500));

        // The tuple is (searching, hasMatches). CombineLatest emits only after both sources have
        // produced a value. While searching with 0 matches, the node is hidden and collapsed; with
        // 3 matches it is shown and expanded. With no search it is shown and its expansion is left
        // alone.
        var searchFilter = filteredEmpty.CombineLatest(this.WhenAnyValue(x => x.IsSearching))
                                        .Select(x => (x.Item2, x.Item1 != 0))
                                        .ObserveOn(RxSchedulers.MainThreadScheduler)
                                        .Subscribe(x =>
                                        {
                                            if (x.Item1)
                                            {
                                                IsExpanded = IsVisible = x.Item2;
                                            }
                                            else
                                            {
                                                IsVisible = true;
                                            }
                                        });

        // AutoRefresh re-emits when any child's SyncStatus changes. The whole collection is then
        // reduced to one status, throttled, and written to this node's SyncStatus.
        var observeSyncStatus = _transformed
                                .Connect()
                                .AutoRefresh(x => x.SyncStatus, TimeSpan.FromMilliseconds(500))
                                .ToCollection()
                                .Throttle(TimeSpan.FromMilliseconds(500))
                                .Select(x => x.ResourceStatus())
                                .ObserveOnMainThread()
                                .BindTo(this, x => x.SyncStatus);

        _searchObservable.OnNext(_ => true);

        // All subscriptions and caches are owned here and released together in Dispose.
        _cleanUp = new CompositeDisposable(_transformed,
                                           filter,
                                           visibleBinding,
                                           searchFilter,
                                           observeSyncStatus,
                                           _runbookSelector);
    }

    /// <summary>
    /// Waits for the runbook with this name to be added to or updated in the cache. The first such
    /// change selects it in the parent, and Take(1) then ends the watch.
    /// </summary>
    private void SelectWhenLoaded(AutomationRunbook runbook)
    {
        _runbookSelector.Disposable = _transformed.Watch(runbook.Name)
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Where(change => change.Reason is ChangeReason.Add or ChangeReason.Update)
                    .Take(1)
                    .Subscribe(change => _parent.Select(change.Current));
    }

    /// <summary>
    /// The selection watch is set up only after the publish call finishes, and whatever errors it
    /// reports are shown first.
    /// </summary>
    public async Task PublishAsync(AutomationRunbook runbook)
    {
        ShowErrorsIfAny(await _runbookService.PublishAsync(runbook));
        SelectWhenLoaded(runbook);
    }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

    private bool _isSearching;

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    public override void Search(string searchText, TextSearchOptions options)
    {
        // Null or empty text clears IsSearching, which makes the node visible again through the
        // combined pipeline.
        IsSearching = !string.IsNullOrEmpty(searchText);
        _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
    }

    private static void Merge(AutomationRunbook existing, AutomationRunbook copy)
    {
        copy.Id = existing.Id;
        copy.CloudCreatedOn = existing.CloudCreatedOn;
        copy.CloudLastModifiedOn = existing.CloudLastModifiedOn;
        copy.SyncStatus = SyncStatus.Synchronized;
    }
}
