/*
 * Builds the "Variables" tree node for one automation account. The variable service's live stream
 * of that account's available variables becomes a cache of child view models keyed by name. That
 * cache is filtered by a replaceable search predicate, sorted by name and bound on the main-thread
 * scheduler as Children. Two more pipelines react to the same cache: one shows or hides the node
 * during a search depending on its match count, and one rolls the children's sync statuses up into
 * this node's SyncStatus. Every pipeline is held in one composite disposable that Dispose tears
 * down.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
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

public class AutomationVariableCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
{
    /// <summary>
    /// Target of the Bind stage: holds the filtered, name-sorted children and is updated only on
    /// the main-thread scheduler.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly IAutomationVariableService _variableService;
    private readonly CompositeDisposable _cleanUp;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Feeds the Filter stage, and each OnNext replaces the predicate and re-evaluates every cached
    /// variable. Filter passes nothing until a first predicate arrives, so the constructor pushes
    /// an accept-all one.
    /// </summary>
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new();
    private bool _isSearching;

    public AutomationVariableCollectionViewModel(
        AutomationAccount account, 
        IAutomationVariableService variableService, 
        IAzureService azureService, 
        IDocumentManager documentManager,
        IDialogService dialogService,
        IMessageService messageService)
        : base("Variables", messageService)
    {
        Account = EnsureArg.IsNotNull(account, nameof(account));
        _variableService = Ensure.Any.IsNotNull(variableService);
        _dialogService = Ensure.Any.IsNotNull(dialogService);

        Create = ReactiveCommand.Create(OnCreate);

        // Only variables of this account for which IsAvailable holds enter the cache. Each becomes
        // a child view model that DisposeMany disposes when it leaves, and ChangeKey re-keys it by
        // Name.
        var allVariables = variableService.Connect(v => v.AccountId == account.Id && v.IsAvailable())
            .Transform(v => new AutomationVariableViewModel(v, variableService, documentManager, azureService, dialogService, messageService))
            .DisposeMany()
            .ChangeKey(x => x.Name)
            .AsObservableCache();

        var filtered = allVariables.Connect()
            .Filter(_searchObservable)
            .Transform(x => (ResourceViewModel)x)
            .AsObservableCache();

        var subscription = filtered.Connect()
            .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _visible)
            .Subscribe();

        // Throttle waits until the match count has been steady for 500 ms, so typing does not make
        // the node flicker. CombineLatest emits only once both IsSearching and at least one count
        // have arrived.
        var searchSubscription = this.WhenAnyValue(x => x.IsSearching)
            .CombineLatest(filtered.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)))
            .Select(x => (x.First, x.Second > 0))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
            {
                // While searching, only show this node when it has results.
                if (x.First)
                {
                    // A search with zero matches hides and collapses the node, and a search with
                    // matches shows and expands it so the hits are visible.
                    IsExpanded = IsVisible = x.Item2;
                }
                else
                {
                    IsVisible = true;
                }
            });

        // AutoRefresh re-emits whenever a child's SyncStatus changes. The whole collection is then
        // reduced by ResourceStatus to one status for this node, throttled so that a burst of
        // changes yields a single update.
        var syncStatusSubscription = allVariables.Connect()
            .AutoRefresh(x => x.SyncStatus, TimeSpan.FromMilliseconds(500))
            .ToCollection()
            .Throttle(TimeSpan.FromMilliseconds(500))
            .Select(x => x.ResourceStatus())
            .ObserveOnMainThread()
            .BindTo(this, x => x.SyncStatus);

        // Initialize the filter.
        _searchObservable.OnNext(_ => true);

        // Disposing allVariables also releases the child view models through its DisposeMany
        // stage.
        _cleanUp = new CompositeDisposable(allVariables, filtered, subscription, searchSubscription, syncStatusSubscription);
    }

    public AutomationAccount Account { get; }

    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

    public ReactiveCommand<Unit, Unit> Create { get; }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    public void Dispose() => _cleanUp.Dispose();

    private bool ReplaceExistingVariablePrompt(string name)
    {
        var message = $"The automation account already has a variable named '{name}'. Do you want to replace it?";

        return ShowYesNo(message) == MessageBoxResult.Yes;
    }

    private bool EnterValuePrompt()
    {
        const string message = "The value of this variable asset is encrypted and cannot be copied. Would you like to enter a value now";

        return ShowYesNo(message) == MessageBoxResult.Yes;
    }

    public override void Search(string searchText, TextSearchOptions options)
    {
        // Null or empty text counts as not searching, so the visibility pipeline keeps the node
        // shown whatever the count. The predicate is still replaced, so the filter applies IsMatch
        // with that text.
        IsSearching = !string.IsNullOrEmpty(searchText);
        
        _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
    }

    /// <summary>
    /// Copies identity and cloud timestamps from an existing entity onto a replacement and marks it
    /// ModifiedOnPrem, so the replacement is treated as a local edit of that same entity.
    /// </summary>
    private static void Merge(AutomationEntity existing, AutomationEntity copy)
    {
        copy.Id = existing.Id;
        copy.CloudCreatedOn = existing.CloudCreatedOn;
        copy.CloudLastModifiedOn = existing.CloudLastModifiedOn;
        copy.SyncStatus = SyncStatus.ModifiedOnPrem;
    }

    private void OnCreate()
    {
        // Passing the account rather than a variable opens the dialog for adding a new variable to
        // that account.
        var viewModel = new AddOrUpdateAutomationVariableViewModel(Account, _variableService, MessageService);

        _dialogService.ShowDialog(viewModel);
    }

    private void UpdateVariable(AutomationVariable variable)
    {
        // Passing an existing variable opens the same dialog for editing that variable.
        var viewModel = new AddOrUpdateAutomationVariableViewModel(variable, _variableService, MessageService);

        _dialogService.ShowDialog(viewModel);
    }
}
