/*
 * Runs the toolbox panel. It holds four resource groups in a DynamicData source list and binds
 * only the visible ones to Children on the main thread. Changes to the search text or any of the
 * three match options are throttled by 750 ms and then run Search. Search pushes the text and
 * combined options into every group and expands them when the text is not blank. All groups that
 * are disposable, the source list and both subscriptions go into one CompositeDisposable that
 * Dispose releases. AddActivityToRunbook sends an activity to a given or the active graphical
 * runbook.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class ToolboxViewModel : GroupViewModel
{
    /// <summary>
    /// Visible groups only, filled by the Bind call in the constructor and kept in step as
    /// IsVisible changes.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _children;
    private readonly IDocumentManager _documentManager;
    /// <summary>
    /// Holds all four groups, hidden ones included; Search and OnCollapse walk this list, so hidden
    /// groups still get searched and collapsed.
    /// </summary>
    private readonly SourceList<ResourceViewModel> _sourceList;
    private readonly CompositeDisposable _cleanUp;

    /// <summary>
    /// Stays null until something assigns it.
    /// </summary>
    private object? _activeItem;
    private bool _matchCase;
    private bool _matchWholeWord;
    private string _searchText = string.Empty;
    private bool _useRegularExpressions;

    public ToolboxViewModel(
        IDocumentManager documentManager,
        IDiscoveryService discoveryService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(messageService)
    {
        _documentManager = EnsureArg.IsNotNull(documentManager);
        // Checked but not stored, because it is only read while the groups are created below.
        EnsureArg.IsNotNull(discoveryService);
        Ensure.Any.IsNotNull(viewModelFactory);

        DisplayName = "Toolbox";
        Icon = Glyphs.ToolboxLarge;

        Collapse = ReactiveCommand.Create(OnCollapse);
        // Search is called directly so clearing takes effect at once instead of after the 750 ms
        // throttle. Setting SearchText also starts the throttled path, which runs Search a second
        // time later.
        ClearSearchText = ReactiveCommand.Create(() =>
        {
            SearchText = string.Empty;
            Search();
        });

        _sourceList = new SourceList<ResourceViewModel>();
        _sourceList.AddRange(new ResourceViewModel[]
        {
            new FavoriteActivitiesViewModel(discoveryService.Favorites, messageService, viewModelFactory)
                {Order = 0},
            new WorkflowResourcesViewModel(this, messageService) {Order = 1},
            new SmartCmdletsViewModel(discoveryService.Modules, messageService, viewModelFactory) {Order = 2},
            new PowerShellViewModel(discoveryService.Modules, messageService, viewModelFactory)
                {Order = 3}
        });

        // AutoRefresh re-runs the IsVisible filter whenever a group raises a change for that
        // property, so groups enter and leave Children without the list being rebuilt. ObserveOn
        // keeps updates to the bound collection on the main thread.
        IDisposable treeBind = _sourceList.Connect()
                                          .AutoRefresh(vm => vm.IsVisible)
                                          .Filter(vm => vm.IsVisible)
                                          .ObserveOn(RxSchedulers.MainThreadScheduler)
                                          .Bind(out _children)
                                          .Subscribe();

        // Skip(1) drops the initial value emitted on subscription, so the search does not fire
        // while the view is still starting up.
        IDisposable searchUpdater = this.WhenAnyValue(
                                            x => x.SearchText,
                                            x => x.MatchCase,
                                            x => x.MatchWholeWord,
                                            x => x.UseRegularExpressions)
                                        .Skip(1)
                                        .Throttle(TimeSpan.FromMilliseconds(750), RxSchedulers.TaskpoolScheduler)
                                        .ObserveOn(RxSchedulers.MainThreadScheduler)
                                        .Subscribe(_ => Search());

        var disposables = new List<IDisposable>();
        // Only groups that implement IDisposable are added, so they are released together with the
        // toolbox.
        disposables.AddRange(_sourceList.Items.OfType<IDisposable>());
        disposables.Add(_sourceList);
        disposables.Add(treeBind);
        disposables.Add(searchUpdater);

        _cleanUp = new CompositeDisposable(disposables.ToArray());
    }

    public object ActiveItem
    {
        // The null-forgiving operator hides the null returned before the first assignment.
        get => _activeItem!;
        set => this.RaiseAndSetIfChanged(ref _activeItem, value);
    }

    public ReadOnlyObservableCollection<ResourceViewModel> Children => _children;

    public ReactiveCommand<Unit, Unit> ClearSearchText { get; }

    public ReactiveCommand<Unit, Unit> Collapse { get; }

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

    public bool UseRegularExpressions
    {
        get => _useRegularExpressions;
        set => this.RaiseAndSetIfChanged(ref _useRegularExpressions, value);
    }

    /// <summary>
    /// Returns without doing anything when no runbook is passed and the active document is not a
    /// graphical runbook.
    /// </summary>
    public void AddActivityToRunbook(Shared.Models.Activity activity, IGraphicalRunbookViewModel? runbook = null)
    {
        // If a specific runbook was not supplied then assume the current one is the intended target.
        runbook ??= _documentManager.ActiveDocument as IGraphicalRunbookViewModel;

        if (runbook is null)
        {
            return;
        }

        // If the target runbook isn't active, then activate it.
        if (!ReferenceEquals(
                _documentManager.ActiveDocument,
                runbook))
        {
            // The target becomes the active document before the activity is added to it.
            runbook.Activate();
        }

        runbook.AddNewActivity(activity);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds flags from the three toggles. For example, MatchCase and UseRegularExpressions both
    /// true, with MatchWholeWord false, gives MatchCase | UseRegex.
    /// </summary>
    private TextSearchOptions GetTextSearchOptions()
    {
        TextSearchOptions options = TextSearchOptions.None;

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
    /// Collapses every group in the source list, including groups hidden from Children.
    /// </summary>
    private void OnCollapse()
    {
        foreach (ResourceViewModel resource in _sourceList.Items)
        {
            resource.Collapse();
        }
    }

    private void Search()
    {
        TextSearchOptions searchOptions = GetTextSearchOptions();
        // Whitespace-only text counts as empty. Groups are then searched but not expanded, and
        // nothing is collapsed again when the search is cleared.
        bool shouldExpand = !string.IsNullOrWhiteSpace(SearchText);

        foreach (ResourceViewModel resource in _sourceList.Items)
        {
            resource.Search(SearchText, searchOptions);

            if (shouldExpand)
            {
                resource.Expand();
            }
        }
    }
}
