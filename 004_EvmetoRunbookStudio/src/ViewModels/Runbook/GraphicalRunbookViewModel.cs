/*
 * Edits a graphical runbook as a live graph of activity and link view models, and keeps the
 * runbook model and the UI-facing caches in step. Each change goes first to the
 * `IGraphicalRunbook` model and then into the `_elements`, `_parameters` or `_outputs` source
 * caches. From the caches, DynamicData pipelines build view models and bind them to `Activities`
 * and `Links` on the main thread. The selected elements set `ActiveElement`, and that in turn
 * drives which commands are enabled, the task screen and lazy refresh. Graph queries, enable and
 * disable cascades, alignment, copy and paste, and the context menu all read the bound
 * `Activities` and `Links` collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using EnsureThat;
using FluentValidation.Results;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using DynamicData.Kernel;
using ReactiveUI;
using DynamicData.Aggregation;
using CommandActivity = Evmeto.RunbookStudio.Shared.Models.CommandActivity;
using JunctionActivity = Evmeto.RunbookStudio.Shared.Models.JunctionActivity;
using WorkflowScriptActivity = Evmeto.RunbookStudio.Shared.Models.WorkflowScriptActivity;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class GraphicalRunbookViewModel : RunbookViewModelBase, IGraphicalRunbookViewModel
{
    /// <summary>
    /// Both helpers are static, so every graphical runbook document shares one validator and one
    /// copy buffer; elements copied in one document can be pasted into another.
    /// </summary>
    private static readonly GraphicalRunbookValidator Validator = new();
    private static readonly CopyPasteHelper CopyPasteHelper = new();
    
    private readonly CompositeDisposable _cleanUp = new();
    /// <summary>
    /// Holds only the activity view models, filtered out of `Elements`; it feeds the bound
    /// `Activities` collection.
    /// </summary>
    private readonly IObservableCache<IActivityViewModel, string> _activities;
    private readonly IDiscoveryService _discoveryService;
    private readonly ILicenseService _licenseService;
    /// <summary>
    /// These are the model-level elements (activities and links), keyed by `Id`. Adding or removing
    /// here is what creates or drops the matching view model in `Elements`.
    /// </summary>
    private readonly SourceCache<RunbookElement, string> _elements;
    private readonly GraphicalRunbookIconFinder _iconFinder;
    private readonly ObservableAsPropertyHelper<bool> _isDisableAllowed;
    private readonly ObservableAsPropertyHelper<bool> _isEnableAllowed;
    private readonly ObservableAsPropertyHelper<bool> _isPasteAllowed;
    private readonly ReadOnlyObservableCollection<IActivityLinkViewModel> _links;
    /// <summary>
    /// Holds the one pending "select this element once its view model exists" subscription.
    /// Assigning a new one disposes the previous one, so only the most recently added element is
    /// auto-selected.
    /// </summary>
    private readonly SerialDisposable _autoSelector = new();
    private readonly SourceCache<RunbookOutput, string> _outputs;
    private readonly SourceCache<RunbookParameter, string> _parameters;
    private readonly IUserOptions _userOptions;
    private bool _isCanvasLoaded;
    private Rect _windowRect;
    private IGraphicalRunbookView? _view;
    private IRunbookElementViewModel? _activeElement;
    private object[] _selectedElements = [];
    private string _displayName = string.Empty;

    public GraphicalRunbookViewModel(
        IGraphicalRunbook runbook,
        IUserOptions userOptions,
        IAutomationRunbookService runbookService,
        IAzureService azureService,
        IDialogService dialogService,
        IDiscoveryService discoveryService,
        IDocumentManager documentManager,
        IFileService fileService,
        ILicenseService licenseService,
        IMessageService messageService,
        IRunbookSerializer runbookSerializer,
        IViewModelFactory viewModelFactory)
        : base(
            runbook,
            runbookService,
            azureService,
            dialogService,
            discoveryService,
            documentManager,
            fileService,
            messageService,
            runbookSerializer,
            viewModelFactory)
    {
        // The base constructor receives the shared services, but these three are kept only here,
        // so they are checked before they are stored.
        EnsureArg.IsNotNull(userOptions);
        EnsureArg.IsNotNull(discoveryService);
        EnsureArg.IsNotNull(licenseService);
        _userOptions = userOptions;
        _discoveryService = discoveryService;
        _licenseService = licenseService;
        _iconFinder = new GraphicalRunbookIconFinder(discoveryService, fileService);

        // The canvas starts in pointer mode at 100% zoom.
        IsPointerEnabled = true;
        ZoomLevel = 1;

        // Add all of the elements
        _elements = new SourceCache<RunbookElement, string>(x => x.Id);

        // Every element model put into `_elements` is turned into a view model by the factory.
        // `Elements` is therefore the view-model mirror of the cache, keyed by the same `Id`.
        Elements = _elements.Connect()
            .Transform(x => viewModelFactory.CreateRunbookElementViewModel(this, x))
            .AsObservableCache()
            .DisposeWith(_cleanUp);

        // This seeding runs after `Elements` is connected, so the initial activities and links
        // reach the view-model cache too.
        _elements.AddOrUpdate(runbook.Activities);
        _elements.AddOrUpdate(runbook.Links);
        _elements.DisposeWith(_cleanUp);

        // Add all of the parameters
        _parameters = new SourceCache<RunbookParameter, string>(x => x.Id);
        _parameters.AddOrUpdate(runbook.Parameters);
        _parameters.DisposeWith(_cleanUp);

        // Parameters and outputs need no view models, so the exposed caches are read-only views of
        // the source caches.
        Parameters = _parameters.AsObservableCache().DisposeWith(_cleanUp);

        // Add all of the outputs
        _outputs = new SourceCache<RunbookOutput, string>(x => x.Id);
        _outputs.AddOrUpdate(runbook.OutputTypes);
        _outputs.DisposeWith(_cleanUp);

        OutputTypes = _outputs.AsObservableCache().DisposeWith(_cleanUp);

        // Activities are picked out by view-model type rather than model type, because later
        // queries work on `IActivityViewModel`.
        _activities = Elements.Connect()
            .Filter(x => x is IActivityViewModel)
            .Transform(x => (IActivityViewModel) x)
            .AsObservableCache()
            .DisposeWith(_cleanUp);

        // Binding on the main thread keeps the collection that WPF observes free of cross-thread
        // updates. `DisposeMany` disposes each activity view model when it leaves the cache.
        _activities.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out var activities)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        Activities = activities;

        // Links follow the same route as activities, but straight from `Elements`. `DisposeMany`
        // disposes each link view model when it is removed.
        Elements.Connect()
            .Filter(x => x is IActivityLinkViewModel)
            .Transform(x => (IActivityLinkViewModel) x)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out var links)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        _links = links;

        // Revalidates the whole runbook whenever any activity's `Refresh` fires. On each
        // collection change, `WhenAnyActivityRefreshed` builds a fresh merge over the current
        // activities. `Switch` drops the merge for the previous membership, so removed activities
        // stop triggering validation.
        Activities
            .ToObservableChangeSet()
            .AutoRefreshOnObservable(x => x.Refresh)
            .Select((IChangeSet<IActivityViewModel> _) => WhenAnyActivityRefreshed())
            .Switch()
            .Subscribe(_ => OnValidate())
            .DisposeWith(_cleanUp);

        // Watch for changes to the label observable
        Activities
            .ToObservableChangeSet()
            .WhenPropertyChanged(x => x.Label)
            .ThrottleUserInput()
            .Subscribe(x => ArrangementHelper.AutoAlign(x.Sender))
            .DisposeWith(_cleanUp);

        // `ActiveElement` is set only when exactly one element is selected. For example, selecting
        // two activities or none gives null, and selecting one link gives that link.
        this.WhenAnyValue(x => x.SelectedElements)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(x => x.Length != 1 ? null : x[0] as IRunbookElementViewModel)
            .BindTo(this, x => x.ActiveElement);

        // Null active elements are filtered out, so `IsEnableAllowed` keeps its last computed
        // value while nothing is active.
        _isEnableAllowed = this.WhenAnyValue(x => x.ActiveElement)
            .WhereNotNull()
            .Select(CanEnableElement)
            .ToProperty(this, x => x.IsEnableAllowed, scheduler: RxSchedulers.MainThreadScheduler);

        // Tracks `IsEnabled` of whichever element is currently active, and follows the chain again
        // when `ActiveElement` changes.
        _isDisableAllowed = this.WhenAnyValue(x => x.ActiveElement.IsEnabled)
            .ToProperty(this, x => x.IsDisableAllowed, scheduler: RxSchedulers.MainThreadScheduler);

        // Paste is allowed as soon as the shared copy buffer holds at least one element. Because
        // the helper is static, a copy made in any document enables paste here.
        CopyPasteHelper.Elements.Connect()
            .ForAggregation()
            .Any()
            .ToProperty(this, x => x.IsPasteAllowed, out _isPasteAllowed)
            .DisposeWith(_cleanUp);

        // Automatically reload elements when the active element changes
        this.WhenAnyValue(x => x.ActiveElement)
            .ThrottleUserInput()
            .Where(x => IsActive && x != null && !x.IsLoaded)
            .Select(_ => Unit.Default)
            .InvokeCommand(this, x => x.ActiveElement!.Refresh);

        // Changing the active element shows its task screen and records it as recently used. This
        // only happens while this document is active.
        this.WhenAnyValue(x => x.ActiveElement)
            .Where(_ => IsActive)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => OnActiveElementChanged());

        AddGetCertificateActivity = ReactiveCommand.Create<AutomationCertificate>(OnAddGetCertificateActivity);
        AddGetConnectionActivity = ReactiveCommand.Create<AutomationConnection>(OnAddGetConnectionActivity);
        AddGetCredentialActivity = ReactiveCommand.Create<AutomationCredential>(OnAddGetCredentialActivity);
        AddGetVariableActivity = ReactiveCommand.Create<AutomationVariable>(OnAddGetVariableActivity);
        AddFavoriteActivity = ReactiveCommand.Create<FavoriteActivity>(OnAddFavoriteActivity);
        AddRunbookActivity = ReactiveCommand.Create<AutomationRunbook>(OnAddRunbookActivity);
        AddJunctionActivity = ReactiveCommand.Create(OnAddJunctionActivity);
        AddInputParameter = ReactiveCommand.Create(OnAddInputParameter);
        AddCodeActivity = ReactiveCommand.Create(OnAddCodeActivity);
        AddFavorite = ReactiveCommand.Create(OnAddToFavorites);
        
        // The alignment, distribute, delete, copy and cut commands can execute only when something
        // is selected.
        var selectionIsNotEmpty = this
            .WhenAnyValue(x => x.SelectedElements)
            .Select(x => x.Length > 0);
        DistributeHorizontally = ReactiveCommand.Create(OnDistributeHorizontally, selectionIsNotEmpty);
        DistributeVertically = ReactiveCommand.Create(OnDistributeVertically, selectionIsNotEmpty);
        AlignTop = ReactiveCommand.Create(OnAlignTop, selectionIsNotEmpty);
        AlignMiddle = ReactiveCommand.Create(OnAlignMiddle, selectionIsNotEmpty);
        AlignBottom = ReactiveCommand.Create(OnAlignBottom, selectionIsNotEmpty);
        AlignLeft = ReactiveCommand.Create(OnAlignLeft, selectionIsNotEmpty);
        AlignCenter = ReactiveCommand.Create(OnAlignCenter, selectionIsNotEmpty);
        AlignRight = ReactiveCommand.Create(OnAlignRight, selectionIsNotEmpty);
        AutoAlign = ReactiveCommand.Create(OnAutoAlign);

        var isEnableAllowed = this.WhenAnyValue(x => x.IsEnableAllowed);
        // Enable and Disable take their can-execute state from the computed properties above, so
        // the toolbar follows the active element.
        Enable = ReactiveCommand.Create(OnEnableActiveElement, isEnableAllowed);
        
        var isDisableAllowed = this.WhenAnyValue(x => x.IsDisableAllowed);
        Disable = ReactiveCommand.Create(OnDisableActivities, isDisableAllowed);
        
        Delete = ReactiveCommand.CreateFromTask(OnDeleteSelected, selectionIsNotEmpty);
        Copy = ReactiveCommand.Create(OnCopySelected, selectionIsNotEmpty);
        Cut = ReactiveCommand.Create(OnCut, selectionIsNotEmpty);
        // Paste is built separately so that its exceptions can be routed to an error dialog.
        Paste = CreatePasteCommand();
        ScaleToFit = ReactiveCommand.Create(OnScaleToFit);
        SelectAll = ReactiveCommand.Create(OnSelectAll);
        ViewCode = ReactiveCommand.Create(OnViewCode);
        
        ScreenShotToFile = ReactiveCommand.Create<FrameworkElement>(OnScreenShotToFile);
        ScreenShotToClipboard = ReactiveCommand.Create<FrameworkElement>(OnScreenShotToClipboard);

        // Registered last so that disposing `_cleanUp` also drops any pending auto-selection.
        _autoSelector.DisposeWith(_cleanUp);
    }
    

    public override ReactiveCommand<Unit, Unit> Paste { get; }
    public ReactiveCommand<Unit, Unit> AddCodeActivity { get; }
    public ReactiveCommand<Unit, Unit> AddFavorite { get; }
    public ReactiveCommand<FavoriteActivity, Unit> AddFavoriteActivity { get; }
    public ReactiveCommand<AutomationCertificate, Unit> AddGetCertificateActivity { get; }
    public ReactiveCommand<AutomationConnection, Unit> AddGetConnectionActivity { get; }
    public ReactiveCommand<AutomationCredential, Unit> AddGetCredentialActivity { get; }
    public ReactiveCommand<AutomationVariable, Unit> AddGetVariableActivity { get; }
    public ReactiveCommand<Unit, Unit> AddInputParameter { get; }
    public ReactiveCommand<Unit, Unit> AddJunctionActivity { get; }
    public ReactiveCommand<AutomationRunbook, Unit> AddRunbookActivity { get; }
    public ReactiveCommand<Unit, Unit> AlignBottom { get; }
    public ReactiveCommand<Unit, Unit> AlignCenter { get; }
    public ReactiveCommand<Unit, Unit> AlignLeft { get; }
    public ReactiveCommand<Unit, Unit> AlignMiddle { get; }
    public ReactiveCommand<Unit, Unit> AlignRight { get; }
    public ReactiveCommand<Unit, Unit> AlignTop { get; }
    public ReactiveCommand<Unit, Unit> AutoAlign { get; }
    public ReactiveCommand<Unit, Unit> Disable { get; }
    public ReactiveCommand<Unit, Unit> DistributeHorizontally { get; }
    public ReactiveCommand<Unit, Unit> DistributeVertically { get; }
    public ReactiveCommand<Unit, Unit> Enable { get; }

    [NoChangeTracking]
    public bool IsCanvasLoaded
    {
        get => _isCanvasLoaded;
        set => this.RaiseAndSetIfChanged(ref _isCanvasLoaded, value);
    }

    [NoChangeTracking]
    public bool IsDisableAllowed => _isDisableAllowed.Value;

    public IObservableCache<RunbookParameter, string> Parameters { get; }
    public ReactiveCommand<FrameworkElement, Unit> ScreenShotToClipboard { get; }
    public ReactiveCommand<FrameworkElement, Unit> ScreenShotToFile { get; }
    public ReactiveCommand<Unit, Unit> ViewCode { get; }

    [NoChangeTracking]
    public Rect WindowRect
    {
        get => _windowRect;
        set => this.RaiseAndSetIfChanged(ref _windowRect, value);
    }
    
    internal IGraphicalRunbookView? View
    {
        get => _view;
        set => this.RaiseAndSetIfChanged(ref _view, value);
    }

    /// <summary>
    /// Clears the document's changed flag and then the change state of every activity and link view
    /// model, so that the saved state becomes the new baseline.
    /// </summary>
    public override void AcceptChanges()
    {
        IsChanged = false;
        
        Activities.AcceptChanges();
        Links.AcceptChanges();
    }

    public override ReactiveCommand<Unit, Unit> Copy { get; }
    public override ReactiveCommand<Unit, Unit> Cut { get; }
    public override ReactiveCommand<Unit, Unit> Delete { get; }
    public override ReactiveCommand<Unit, Unit> ScaleToFit { get; }
    public override ReactiveCommand<Unit, Unit> SelectAll { get; }

    [NoChangeTracking]
    public IRunbookElementViewModel? ActiveElement
    {
        get => _activeElement;
        set => this.RaiseAndSetIfChanged(ref _activeElement, value);
    }
    
    public ReadOnlyObservableCollection<IActivityViewModel> Activities { get; }

    /// <summary>
    /// Fills in the link colour from the user's default link colour through `IfNullOrEmpty`. It
    /// then writes to the model before the cache, so the view model that the cache creates sees a
    /// link the runbook already contains.
    /// </summary>
    public void AddOrUpdate(ActivityLink link)
    {
        ArgumentNullException.ThrowIfNull(link, nameof(link));
        link.StrokeColor = link.StrokeColor.IfNullOrEmpty(_userOptions.LinkStrokeColor);

        Runbook.AddOrUpdate(link);
        _elements.AddOrUpdate(link);
        MarkChanged();
    }

    public void AddOrUpdate(RunbookOutput output)
    {
        EnsureArg.IsNotNull(output, nameof(output));

        Runbook.AddOrUpdate(output);
        _outputs.AddOrUpdate(output);
        MarkChanged();
    }

    /// <summary>
    /// Collects every module the discovery service reports as unsupported for this runbook and
    /// throws one dependency exception that lists all of them. It returns quietly when there are
    /// none.
    /// </summary>
    public void CheckForUnsupportedModules()
    {
        var unsupportedModules = _discoveryService.ListUnsupportedModules(Runbook).ToList();

        if (unsupportedModules.Count != 0)
        {
            throw ExceptionFactory.RunbookDependencyNotFoundException(unsupportedModules);
        }
    }

    /// <summary>
    /// Builds a link from the parent's default link type and stroke colour, joining the two given
    /// connection points. If the runbook rejects the link, nothing is added and nothing is
    /// reported. Otherwise the link is added and selected once its view model appears.
    /// </summary>
    public void CreateActivityLink(
        IActivityViewModel? parentActivity,
        IActivityViewModel childActivity,
        string? parentActivityPoint,
        string? childActivityPoint)
    {
        
        ArgumentNullException.ThrowIfNull(parentActivity, nameof(parentActivity));

        var link = new ActivityLink
        {
            LinkType = parentActivity.GetDefaultLinkType(),
            ParentActivity = parentActivity?.Id,
            ParentActivityPoint = parentActivityPoint,
            ChildActivity = childActivity?.Id,
            ChildActivityPoint = childActivityPoint,
            StrokeColor = parentActivity?.StrokeColor.ToString() ?? _userOptions.LinkStrokeColor
        };

        if (!Runbook.IsValidLink(link))
        {
            return;
        }

        AddOrUpdate(link);
        SelectWhenLoaded(link);
    }

    public IObservableCache<IRunbookElementViewModel, string> Elements { get; }

    /// <summary>
    /// Matching is ordinal and case-sensitive, and the first activity with that label wins.
    /// </summary>
    public IActivityViewModel? FindActivityByLabel(string label)
    {
        EnsureArg.IsNotNullOrEmpty(label, nameof(label));
        return Activities.FirstOrDefault(x => x.Label.Equals(label, StringComparison.Ordinal));
    }

    public IActivityViewModel? GetActivity(string id)
    {
        EnsureArg.IsNotNullOrEmpty(id, nameof(id));
        return GetElement(id) as IActivityViewModel;
    }

    /// <summary>
    /// The runbook model finds the ancestors, and each model is mapped back to its view model by
    /// reference. `First` requires every returned model to have a view model in `Activities`.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetAncestors(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        return Runbook
            .FindAncestors(activity.Model)
            .Select(model => Activities.First(x => ReferenceEquals(x.Model, model)));
    }

    /// <summary>
    /// Only links leaving from the connection point named exactly "Bottom" count, compared
    /// case-sensitively. Children that cannot be resolved are skipped.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetBottomChildren(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        var outgoingLinks = Links
            .Where(x => "Bottom".Equals(x.ParentActivityPoint) && x.ParentActivityId == activity.Id);

        foreach (var outgoingLink in outgoingLinks)
        {
            var activityById = outgoingLink.GetChild();

            if (activityById != null)
            {
                yield return activityById;
            }
        }
    }

    /// <summary>
    /// Yields the child view model of each outgoing link, and skips links whose child does not
    /// resolve. A child reached by two links is yielded twice.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetChildren(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        var outgoingLinks = Links
            .Where(x => activity.Id.Equals(x.ParentActivityId, StringComparison.Ordinal));

        foreach (var outgoingLink in outgoingLinks)
        {
            var activityById = outgoingLink.GetChild();

            if (activityById != null)
            {
                yield return activityById;
            }
        }
    }

    /// <summary>
    /// Mirrors `GetAncestors`: the model finds the descendants and each model is mapped back to its
    /// view model by reference.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetDescendants(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        return Runbook
            .FindDescendants(activity.Model)
            .Select(model => Activities.First(x => ReferenceEquals(x.Model, model)));
    }

    public Uri GetIconUrl(IActivityViewModel activity)
    {
        return _iconFinder.GetIconUrl(activity);
    }

    public IEnumerable<IActivityLinkViewModel> GetLinks(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        // Incoming links come first, then outgoing links; a link from an activity to itself
        // appears in both.
        return GetIncomingLinks(activity).Concat(GetOutgoingLinks(activity));
    }

    public IEnumerable<IActivityLinkViewModel> GetIncomingLinks(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        return Links.Where(x => activity.Id.Equals(x.ChildActivityId, StringComparison.Ordinal));
    }

    /// <summary>
    /// A leaf is any activity that is the parent of no link. For example, with links A→B and B→C,
    /// only C is returned.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetLeafActivities()
    {
        var parentNodes = Links.Select(x => x.ParentActivityId).Distinct().ToList();
        return Activities.Where(x => !parentNodes.Contains(x.Id));
    }

    public IActivityLinkViewModel? GetLink(string id)
    {
        EnsureArg.IsNotNullOrEmpty(id, nameof(id));
        return GetElement(id) as IActivityLinkViewModel;
    }

    /// <summary>
    /// With no connection point given, every outgoing link is returned. Otherwise only links whose
    /// parent point matches, ignoring case in the current culture, are returned, so "bottom"
    /// matches "Bottom".
    /// </summary>
    public IEnumerable<IActivityLinkViewModel> GetOutgoingLinks(IActivityViewModel activity, string? connectionPoint = null)
    {
        var links = Links.Where(x => activity.Id.Equals(x.ParentActivityId, StringComparison.Ordinal));

        return !string.IsNullOrEmpty(connectionPoint)
            ? links.Where(x => connectionPoint.Equals(x.ParentActivityPoint, StringComparison.CurrentCultureIgnoreCase))
            : links;
    }

    /// <summary>
    /// Links with an empty parent id, or whose parent no longer resolves, are skipped. As with
    /// `GetChildren`, a parent linked twice is yielded twice.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetParents(IActivityViewModel activity)
    {
        ArgumentNullException.ThrowIfNull(activity, nameof(activity));

        var incomingLinks = Links.Where(x => activity.Id.Equals(x.ChildActivityId, StringComparison.Ordinal));

        foreach (var incomingLink in incomingLinks)
        {
            if (!string.IsNullOrEmpty(incomingLink.ParentActivityId))
            {
                var activityById = GetActivity(incomingLink.ParentActivityId);

                if (activityById != null)
                {
                    yield return activityById;
                }
            }
        }
        
    }

    /// <summary>
    /// A root is any activity that no resolvable link points into. Ids are gathered into an ordinal
    /// hash set so that each activity is checked in constant time.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetRootActivities()
    {
        var childActivities = Links
            .Select(x => x.GetChild())
            .Where(x => x != null)
            .Select(x => x!.Id)
            .ToHashSet(StringComparer.Ordinal);

        return Activities.Where(activity => !childActivities.Contains(activity.Id));
    }

    /// <summary>
    /// Siblings are found through each parent in turn, so an activity sharing two parents with the
    /// given one is yielded once per shared parent.
    /// </summary>
    public IEnumerable<IActivityViewModel> GetSiblings(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));

        foreach (var parent in activity.Parents)
        {
            foreach (var child in GetChildren(parent))
            {
                if (!ReferenceEquals(child, activity))
                {
                    yield return child;
                }
            }
        }
    }

    /// <summary>
    /// Sizes come from the rendered view. Before a view is attached, a zero `Size` is returned.
    /// </summary>
    public Size GetSize(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));
        return View?.GetSize(activity) ?? new Size();
    }

    public bool HasPipelineFrom(IActivityViewModel ancestor, IActivityViewModel descendant)
    {
        EnsureArg.IsNotNull(ancestor, nameof(ancestor));
        EnsureArg.IsNotNull(descendant, nameof(descendant));
        // Delegates to the runbook model, comparing the underlying models rather than view models.
        return Runbook.HasPiplelineFrom(ancestor.Model, descendant.Model);
    }

    [NoChangeTracking]
    public bool IsEnableAllowed => _isEnableAllowed.Value;

    public bool IsErrorHandler(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));
        return Runbook.IsErrorHandler(activity.Model);
    }

    [NoChangeTracking]
    public bool IsPasteAllowed => _isPasteAllowed.Value;

    public bool IsValidLink(IActivityLinkViewModel link)
    {
        EnsureArg.IsNotNull(link);
        return Runbook.IsValidLink(link.Model);
    }

    public ReadOnlyObservableCollection<IActivityLinkViewModel> Links => _links;

    public IObservableCache<RunbookOutput, string> OutputTypes { get; }

    /// <summary>
    /// Removes the output from the model first and then from the cache, and marks the document
    /// changed.
    /// </summary>
    public void Remove(RunbookOutput output)
    {
        EnsureArg.IsNotNull(output, nameof(output));
        Runbook.RemoveOutput(output);
        _outputs.Remove(output);
        MarkChanged();
    }

    /// <summary>
    /// Clears the selection if the activity is active, so nothing keeps pointing at a removed
    /// element. Its links are copied to a list before removal because each `Remove(link)` changes
    /// `Links`. The links go before the activity, so no link is left with a missing endpoint.
    /// </summary>
    public void Remove(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));

        if (activity == ActiveElement)
        {
            ActiveElement = null;
            SelectedElements = [];
        }
        
        var links = GetLinks(activity).ToList();
        foreach (IActivityLinkViewModel link in links)
        {
            Remove(link);
        }

        Runbook.RemoveActivity(activity.Model);
        _elements.Remove(activity.Model);
        MarkChanged();
    }

    /// <summary>
    /// Each element is routed through the type switch below, so elements that are neither
    /// activities nor links are passed over.
    /// </summary>
    public void Remove(IEnumerable<IRunbookElementViewModel> elements)
    {
        EnsureArg.IsNotNull(elements, nameof(elements));

        foreach (var element in elements)
        {
            Remove(element);
        }
    }

    /// <summary>
    /// Returns false, and changes nothing, for element types other than activities and links.
    /// </summary>
    public bool Remove(IRunbookElementViewModel element)
    {
        switch (element)
        {
            case IActivityViewModel activity:
                Remove(activity);
                return true;
            case IActivityLinkViewModel link:
                Remove(link);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Same order as activity removal: clear the selection if needed, remove from the model, then
    /// drop the view model through the cache.
    /// </summary>
    public void Remove(IActivityLinkViewModel link)
    {
        EnsureArg.IsNotNull(link);

        if (link == ActiveElement)
        {
            ActiveElement = null;
            SelectedElements = [];
        }

        Runbook.Remove(link.Model);
        _elements.Remove(link.Model);
        MarkChanged();
    }

    public IGraphicalRunbook Runbook => (IGraphicalRunbook) base.Runbook;

    /// <summary>
    /// Only clears the current selection; the arguments are not read.
    /// </summary>
    public void SelectElements(params IRunbookElementViewModel[] elements)
    {
        ClearSelection();
    }

    /// <summary>
    /// Tells every element about an activity rename so that each can update its own data sources.
    /// </summary>
    public void UpdateActivityOutputDataSources(string oldName, string newName)
    {
        foreach (var element in Elements.Items)
        {
            element.ActivityNameChanged(oldName, newName);
        }
    }

    /// <summary>
    /// Rebuilds the "Insert" submenu from scratch on each call, so lists of favourites, recent
    /// commands and Azure assets reflect their current state. Code and Junction entries always come
    /// first, followed by Favorite and Recently used groups. Both groups feed
    /// `AddFavoriteActivity`.
    /// </summary>
    public void UpdateContextMenu(XamContextMenu contextMenu)
    {
        var menuBuilder = new ContextMenuBuilder(contextMenu);
        var insertGroup = menuBuilder["Insert"];

        insertGroup.Clear();
        insertGroup
            .AddMenuItem("Code")
            .WithCommand(AddCodeActivity);
        insertGroup
            .AddMenuItem("Junction")
            .WithCommand(AddJunctionActivity);
        insertGroup
            .AddSeparator();

        // Favourites are sorted by command name. An empty list produces one disabled "(None)"
        // entry, so the submenu is never blank.
        var favorites = _discoveryService
            .Favorites
            .ListFavourites()
            .OrderBy(x => x.CommandName)
            .ToList();

        var favoriteGroup = insertGroup.AddMenuItem("Favorite");

        if (favorites.Count != 0)
        {
            foreach (var favorite in favorites)
            {
                favoriteGroup
                    .AddMenuItem(favorite.CommandName)
                    .WithCommand(AddFavoriteActivity)
                    .WithCommandParameter(favorite);
            }
        }
        else
        {
            favoriteGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        var recentlyUsed = _discoveryService
            .RecentActivities
            .Items
            .OrderBy(x => x.CommandName)
            .ToList();

        var recentGroup = insertGroup.AddMenuItem("Recently used");

        if (recentlyUsed.Count != 0)
        {
            foreach (var activity in recentlyUsed)
            {
                recentGroup
                    .AddMenuItem(activity.CommandName)
                    .WithCommand(AddFavoriteActivity)
                    .WithCommandParameter(activity);
            }
        }
        else
        {
            recentGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        // Without an active automation account, the menu stops after the local groups and no Azure
        // asset groups are shown.
        var account = AzureService.ActiveAutomationAccount;

        if (account == null)
        {
            return;
        }

        insertGroup.AddSeparator();

        // Only runbooks that `CanAddRunbook` accepts are listed, sorted by name. Each runbook
        // entry passes its asset as the command parameter.
        var runbooks = AzureService
            .ListSharedResources<AutomationRunbook>(account)!
            .Where(CanAddRunbook)
            .OrderBy(x => x.Name)
            .ToList();

        var runbookGroup = insertGroup.AddMenuItem("Runbook");

        if (runbooks.Count != 0)
        {
            foreach (var runbook in runbooks)
            {
                runbookGroup
                    .AddMenuItem(runbook.Name)
                    .WithCommand(AddRunbookActivity)
                    .WithCommandParameter(runbook);
            }
        }
        else
        {
            runbookGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        insertGroup.AddSeparator();

        // Certificates, connections, credentials and variables below all follow one pattern. Each
        // is sorted by name, becomes an item carrying the asset as its command parameter, and
        // shows "(None)" when the list is empty.
        var certificates = AzureService
            .ListSharedResources<AutomationCertificate>(account)!
            .OrderBy(x => x.Name)
            .ToList();

        var certificateGroup = insertGroup.AddMenuItem("Certificate");

        if (certificates.Count != 0)
        {
            foreach (var certificate in certificates)
            {
                certificateGroup
                    .AddMenuItem(certificate.Name)
                    .WithCommand(AddGetCertificateActivity)
                    .WithCommandParameter(certificate);
            }
        }
        else
        {
            certificateGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        var connections = AzureService
            .ListSharedResources<AutomationConnection>(account)!
            .OrderBy(x => x.Name)
            .ToList();

        var connectionGroup = insertGroup.AddMenuItem("Connection");

        if (connections.Count != 0)
        {
            foreach (var connection in connections)
            {
                connectionGroup
                    .AddMenuItem(connection.Name)
                    .WithCommand(AddGetConnectionActivity)
                    .WithCommandParameter(connection);
            }
        }
        else
        {
            connectionGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        var credentials = AzureService
            .ListSharedResources<AutomationCredential>(account)!
            .OrderBy(x => x.Name)
            .ToList();

        var credentialGroup = insertGroup.AddMenuItem("Credential");

        if (credentials.Count != 0)
        {
            foreach (var credential in credentials)
            {
                credentialGroup
                    .AddMenuItem(credential.Name)
                    .WithCommand(AddGetCredentialActivity)
                    .WithCommandParameter(credential);
            }
        }
        else
        {
            credentialGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }

        var variables = AzureService
            .ListSharedResources<AutomationVariable>(account)!
            .OrderBy(x => x.Name)
            .ToList();

        var variableGroup = insertGroup.AddMenuItem("Variable");

        if (variables.Count != 0)
        {
            foreach (var variable in variables)
            {
                variableGroup
                    .AddMenuItem(variable.Name)
                    .WithCommand(AddGetVariableActivity)
                    .WithCommandParameter(variable);
            }
        }
        else
        {
            variableGroup
                .AddMenuItem("(None)")
                .Enabled(false);
        }
    }

    /// <summary>
    /// Broadcasts a runbook parameter rename to every element so that data sources bound to the old
    /// name follow it.
    /// </summary>
    public void UpdateRunbookParameterDataSources(string oldName, string newName)
    {
        foreach (var item in Elements.Items)
        {
            item.RunbookParameterNameChanged(oldName, newName);
        }
    }

    [NoChangeTracking]
    public override string DisplayName
    {
        get => _displayName;
        set => this.RaiseAndSetIfChanged(ref _displayName, value);
    }

    /// <summary>
    /// Gives the activity a label no other activity uses and moves it off any occupied spot. It
    /// fills in the default stroke colour only when none is set. The activity is added to the model
    /// and the cache, and the new view model is selected once it is created.
    /// </summary>
    public override void AddNewActivity(Activity activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));
        
        activity.Name = SelectUniqueName(activity);

        var position = FindBestPosition(activity);
        activity.Position = new Position(position.X, position.Y);

        if (string.IsNullOrEmpty(activity.StrokeColor))
        {
            activity.StrokeColor = _userOptions.ActivityStrokeColor;   
        }
        
        Runbook.AddOrUpdate(activity);
        _elements.AddOrUpdate(activity);
        SelectWhenLoaded(activity);
        MarkChanged();
    }

    public void AddOrUpdate(RunbookParameter parameter)
    {
        EnsureArg.IsNotNull(parameter);
        
        Runbook.AddOrUpdate(parameter);
        _parameters.AddOrUpdate(parameter);
        MarkChanged();
    }

    /// <summary>
    /// Uses the active element's own task screen when it has one. Otherwise, including when nothing
    /// is active, it falls back to the document-level task view model.
    /// </summary>
    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return ActiveElement?.CreateTaskScreen()
               ?? ViewModelFactory.CreateTaskViewModel(this);
    }

    /// <summary>
    /// Looks the id up in the view-model cache and returns null when no element has that id.
    /// </summary>
    public IRunbookElementViewModel? GetElement(string id)
    {
        EnsureArg.IsNotNullOrEmpty(id, nameof(id));

        var element = Elements.Lookup(id);
        return element.ValueOrDefault();
    }

    public bool IsRootActivity(Activity activity)
    {
        return Runbook.IsRootActivity(activity);
    }

    /// <summary>
    /// Asks for confirmation first, and answering No leaves everything untouched. The selection is
    /// copied to a list so that clearing `SelectedElements` mid-loop does not disturb the loop.
    /// Each element's own `Remove` command is awaited in turn.
    /// </summary>
    public async Task OnDeleteSelected()
    {
        var result = ShowYesOrNo("Are you sure you want to delete the selected elements?");

        if (result == MessageBoxResult.No)
        {
            return;
        }

        var activities = SelectedElements.OfType<IRunbookElementViewModel>().ToList();

        foreach (var element in activities)
        {
            // The selection is cleared before the active element is deleted, so the UI never shows
            // a removed element as active.
            if (ActiveElement == element)
            {
                SelectedElements = [];
            }

            await element.Remove.Execute();
        }
    }

    /// <summary>
    /// Selects every activity followed by every link, copied into a new object array for the
    /// selection binding.
    /// </summary>
    public void OnSelectAll()
    {
        List<IRunbookElementViewModel> items = [];
        items.AddRange(Activities);
        items.AddRange(Links);

        var idx = 0;
        var newSelection = new object[items.Count];
        foreach (IRunbookElementViewModel item in items)
        {
            newSelection[idx++] = item;
        }

        SelectedElements = newSelection;
    }
    
    public void Remove(RunbookParameter parameter)
    {
        EnsureArg.IsNotNull(parameter);
        Runbook.RemoveParameter(parameter);
        _parameters.Remove(parameter);
        MarkChanged();
    }
    
    /// <summary>
    /// Disposes every pipeline and cache registered in `_cleanUp` before the base class releases
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// A fresh upload validator is built on each call, with the Azure and license services it
    /// needs.
    /// </summary>
    protected override ValidationResult GetUploadValidationResult()
    {
        var validator = new UploadGraphicalRunbookValidator(AzureService, _licenseService);
        return validator.Validate(Runbook);
    }

    protected override async Task<string> GetRunbookDraftContent()
    {
        var serializer = new RunbookSerializer(_discoveryService, FileService, _userOptions);
        return await serializer.SerializeAsync(Runbook, false);
    }

    /// <summary>
    /// The window rectangle is captured from the view before the selection is cleared. Without a
    /// view it becomes `Rect.Empty`.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
        WindowRect = View?.WindowRect ?? Rect.Empty;
        SelectedElements = [];
        base.OnDeactivate(close);
    }

    /// <summary>
    /// Each `Edit` batches its clear and refill into one change set, so the view models are rebuilt
    /// in one pass rather than item by item. The selection is emptied first because the old view
    /// models are about to be replaced.
    /// </summary>
    protected override void OnReload()
    {
        SelectedElements = [];

        _elements.Edit(updater =>
        {
            updater.Clear();
            updater.AddOrUpdate(Runbook.Activities);
            updater.AddOrUpdate(Runbook.Links);
        });

        _parameters.Edit(updater =>
        {
            updater.Clear();
            updater.AddOrUpdate(Runbook.Parameters);
        });

        _outputs.Edit(updater =>
        {
            updater.Clear();
            updater.AddOrUpdate(Runbook.OutputTypes);
        });
    }

    protected override void OnValidate()
    {
        ValidationResult = Validator.Validate(Runbook);
    }
    
    /// <summary>
    /// Script runbooks can never be added. Other runbooks qualify only when their workflow support
    /// matches this document's runbook type; for example, a workflow runbook can only be added to a
    /// workflow-capable runbook.
    /// </summary>
    private bool CanAddRunbook(AutomationRunbook asset)
    {
        if (asset.RunbookType == AutomationRunbookType.Script)
        {
            return false;
        }

        return asset.RunbookType.SupportsWorkflow() == RunbookType.SupportsWorkflow();
    }

    /// <summary>
    /// Only disabled activities can be enabled. An activity inside a cycle, which is its own
    /// ancestor, is always allowed. Otherwise it needs no parents, or at least one enabled parent.
    /// </summary>
    private bool CanEnableElement(IRunbookElementViewModel element)
    {
        if (element is not IActivityViewModel activity)
        {
            return false;
        }

        if (activity.IsEnabled)
        {
            return false;
        }

        var ancestors = GetAncestors(activity).ToList();

        if (ancestors.Contains(activity))
        {
            // If this activity is a cyclic then enabling it is good.
            return true;
        }

        var parents = GetParents(activity).ToList();

        // If this activity has no parents, it can be enabled.
        if (parents.Count == 0)
        {
            return true;
        }

        // if the activity has any parents, at least one of them must be enabled.
        return parents.Any(x => x.IsEnabled);
    }

    /// <summary>
    /// Paste can execute only while the shared buffer has content. Failures are shown as an error
    /// dialog through `ThrownExceptions`.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreatePasteCommand()
    {
        var command = ReactiveCommand.Create(
            OnPaste,
            this.WhenAnyValue(x => x.IsPasteAllowed));
        command.ThrownExceptions.Subscribe(DialogService.ShowError);
        return command;
    }

    /// <summary>
    /// Disables breadth-first. The activity, all its incoming links and all its outgoing links are
    /// switched off, and its children are queued. A queued activity is disabled, and its subtree
    /// explored, only if none of its incoming links is still enabled. For example, with A→B and
    /// C→B, disabling A turns off link A→B, but B stays enabled because C→B is still on.
    /// </summary>
    private void DisableActivity(IActivityViewModel activity)
    {
        // Disable the activity itself. 
        var queue = new Queue<IActivityViewModel>();
        activity.IsEnabled = false;

        // Disable the links it takes.
        foreach (var link in GetIncomingLinks(activity))
        {
            link.IsEnabled = false;
        }

        // Then deactivate all links and activities it outputs to.
        foreach (var outputLink in GetOutgoingLinks(activity))
        {
            if (!string.IsNullOrEmpty(outputLink.ChildActivityId))
            {
                outputLink.IsEnabled = false;
                var child = GetActivity(outputLink.ChildActivityId);
                if (child != null)
                {
                    queue.Enqueue(child);
                }
            }
        }

        while (queue.Count != 0)
        {
            var current = queue.Dequeue();
            // Activities already disabled are skipped, which also stops the walk from looping
            // around cycles.
            if (current.IsEnabled == false)
            {
                continue;
            }

            if (GetIncomingLinks(current).Any(x => x.IsEnabled))
            {
                // The activity or link has other active parents. Leave them alone and don't traverse the downstream graph.
                continue;
            }

            current.IsEnabled = false;

            // Disable all activities and links that it outputs to.
            foreach (var outputLink in GetOutgoingLinks(current))
            {
                if (!string.IsNullOrEmpty(outputLink.ChildActivityId))
                {
                    outputLink.IsEnabled = false;
                    var child = GetActivity(outputLink.ChildActivityId);
                    if (child != null)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starting from the activity's own position, it steps 50 units right and 50 down until no
    /// activity sits exactly there. For example, if (100,100) and (150,150) are both taken, the
    /// result is (200,200).
    /// </summary>
    private Point FindBestPosition(Activity activity)
    {
        var result = new Point(activity.Position.X, activity.Position.Y);

        if (Runbook.Activities == null)
        {
            return result;
        }

        while (Activities.Any(x => x.Position == result))
        {
            result.X += 50;
            result.Y += 50;
        }

        return result;
    }

    /// <summary>
    /// Uses the view's current drop point, or (100,100) when no view is attached.
    /// </summary>
    private Position GetActivityDropPosition()
    {
        var point = View?.GetDropPosition() ?? new Point(100, 100);
        return new Position(point.X, point.Y);
    }

    /// <summary>
    /// Finds the module or throws a module-not-found exception. If the module's discovery info
    /// exists but does not list the command as a command activity (ignoring case), a smart activity
    /// is built. Otherwise, including when there is no discovery info, a plain command activity is
    /// built.
    /// </summary>
    private Activity BuildActivityFromFavourite(FavoriteActivity favorite)
    {
        var moduleName = favorite.ModuleName;
        var commandName = favorite.CommandName;
        var position = GetActivityDropPosition();

        var module = _discoveryService.Modules.LookupModule(moduleName);
        var powerShellModule = module.ValueOrThrow(() => ExceptionFactory.PowerShellModuleNotFoundException(moduleName));

        var info = powerShellModule.DiscoveryType;
        if (info != null && !info.CommandActivities.Contains(commandName, StringComparer.OrdinalIgnoreCase))
        {
            return new SmartActivity(new SmartActivityType(moduleName, commandName))
            {
                Position = new Position(position.X, position.Y)
            };
        }

        return new CommandActivity(new CommandActivityType(moduleName, commandName))
        {
            Position = new Position(position.X, position.Y)
        };
    }

    private void OnActiveElementChanged()
    {
        ShowTaskScreen();

        if (ActiveElement is IActivityViewModel activity)
        {
            _discoveryService.UpdateRecentlyUsed(activity.Model);
        }
    }

    /// <summary>
    /// New activities are placed at the drop position, and `AddNewActivity` then moves them if that
    /// spot is taken.
    /// </summary>
    private void OnAddCodeActivity()
    {
        var position = GetActivityDropPosition();
        var activity = new WorkflowScriptActivity
        {
            Position = new Position(position.X, position.Y)
        };

        AddNewActivity(activity);
    }

    private void OnAddFavoriteActivity(FavoriteActivity? favorite)
    {
        ArgumentNullException.ThrowIfNull(favorite, nameof(favorite));

        try
        {
            var activity = BuildActivityFromFavourite(favorite);
            AddNewActivity(activity);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    /// <summary>
    /// Builds a command activity for the asset-retrieval cmdlet and sets its Name parameter to the
    /// asset's name as a constant. Lookup or build failures that raise `RunbookStudioException` are
    /// shown to the user instead of propagating. The connection, credential and variable handlers
    /// below follow the same pattern.
    /// </summary>
    private void OnAddGetCertificateActivity(AutomationCertificate? asset)
    {
        ArgumentNullException.ThrowIfNull(asset, nameof(asset));

        try
        {
            var position = GetActivityDropPosition();
            var activity = new CommandActivity(
                new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationCertificate")))
            {
                Position = new Position(position.X, position.Y)
            };

            activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name!);

            AddNewActivity(activity);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    private void OnAddGetConnectionActivity(AutomationConnection? asset)
    {
        ArgumentNullException.ThrowIfNull(asset, nameof(asset));

        try
        {
            var position = GetActivityDropPosition();
            var activity = new CommandActivity(
                new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationConnection")))
            {
                Position = new Position(position.X, position.Y)
            };

            activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name!);

            AddNewActivity(activity);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    private void OnAddGetCredentialActivity(AutomationCredential? asset)
    {
        ArgumentNullException.ThrowIfNull(asset, nameof(asset));

        try
        {
            var position = GetActivityDropPosition();
            var activity = new CommandActivity(
                new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationPSCredential")))
            {
                Position = new Position(position.X, position.Y)
            };

            activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name!);

            AddNewActivity(activity);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    private void OnAddGetVariableActivity(AutomationVariable asset)
    {
        ArgumentNullException.ThrowIfNull(asset, nameof(asset));

        try
        {
            var position = GetActivityDropPosition();
            var activity = new CommandActivity(
                new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationVariable")))
            {
                Position = position
            };

            activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name!);

            AddNewActivity(activity);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    private void OnAddInputParameter()
    {
        // The new parameter will be added to the runbook by this method
        DialogService.ShowAddOrUpdateRunbookParameterDialog(this, null);
    }

    private void OnAddJunctionActivity()
    {
        var position = GetActivityDropPosition();
        var activity = new JunctionActivity
        {
            Position = position
        };

        AddNewActivity(activity);
    }

    /// <summary>
    /// Copies each parameter of the target runbook into the activity type, upper-casing the display
    /// name; for example, "vmName" becomes "VMNAME". An empty list is used when the mapping yields
    /// null.
    /// </summary>
    private void OnAddRunbookActivity(AutomationRunbook asset)
    {
        var position = GetActivityDropPosition();

        var parameters = asset.Parameters
                             .Select(x => new Shared.Models.Parameter(x.Name)
                             {
                                 DisplayName = x.Name.ToUpperInvariant(),
                                 TypeName = x.TypeName,
                                 IsRequired = x.IsRequired,
                                 DefaultValue = x.DefaultValue
                             })
                             .ToList()
                         ?? [];

        var activity = new InvokeRunbookActivity(
            new InvokeRunbookActivityType(asset.Name!)
            {
                Parameters = parameters,
                OutputTypes = asset.OutputTypes
            })
        {
            Position = position
        };

        AddNewActivity(activity);
    }

    /// <summary>
    /// Only activities can become favourites; links and an empty selection are ignored.
    /// </summary>
    private void OnAddToFavorites()
    {
        if (ActiveElement is IActivityViewModel activity)
        {
            activity.AddToFavorites();
        }
   }

    /// <summary>
    /// Each alignment and distribution handler passes only the selected activities, so selected
    /// links take no part.
    /// </summary>
    private void OnAlignBottom()
    {
        ArrangementHelper.AlignBottom(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAlignCenter()
    {
        ArrangementHelper.AlignCenter(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAlignLeft()
    {
        ArrangementHelper.AlignLeft(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAlignMiddle()
    {
        ArrangementHelper.AlignMiddle(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAlignRight()
    {
        ArrangementHelper.AlignRight(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAlignTop()
    {
        ArrangementHelper.AlignTop(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnAutoAlign()
    {
        ArrangementHelper.AutoAlign(this);
    }

    /// <summary>
    /// Copies the models, not the view models, into the shared buffer.
    /// </summary>
    private void OnCopySelected()
    {
        var selected = SelectedElements.Cast<IRunbookElementViewModel>().Select(x => x.Model);
        CopyPasteHelper.Copy(selected);
    }

    /// <summary>
    /// The selection is captured once, so the same elements are copied and then removed.
    /// </summary>
    private void OnCut()
    {
        var selected = SelectedElements.Cast<IRunbookElementViewModel>().ToList();
        CopyPasteHelper.Copy(selected.Select(x => x.Model));

        Remove(selected);
    }

    /// <summary>
    /// After disabling, the selection is cleared so the active element and the command states are
    /// worked out again.
    /// </summary>
    private void OnDisableActivities()
    {
        foreach (var activity in SelectedElements.OfType<IActivityViewModel>())
        {
            DisableActivity(activity);
        }

        SelectedElements = [];
    }

    private void OnDistributeHorizontally()
    {
        
        ArrangementHelper.DistributeHorizontally(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    private void OnDistributeVertically()
    {
        ArrangementHelper.DistributeVertically(SelectedElements.OfType<IActivityViewModel>().ToList());
    }

    /// <summary>
    /// Enables the active activity and all its distinct descendants, then sets each incoming link
    /// to match its parent's state. The links are set in a second pass, after every descendant is
    /// enabled. For example, with A→B→C, if C came before B in a single pass, link B→C would copy
    /// B's old disabled state.
    /// </summary>
    private void OnEnableActiveElement()
    {
        if (ActiveElement is not IActivityViewModel activity)
        {
            return;
        }

        void EnableIncomingLinks(IActivityViewModel childActivity)
        {
            var incomingLinks = GetIncomingLinks(childActivity);

            foreach (var incomingLink in incomingLinks)
            {
                if (!string.IsNullOrEmpty(incomingLink.ParentActivityId))
                {
                    var parent = GetActivity(incomingLink.ParentActivityId);
                    // A link whose parent cannot be found is left disabled.
                    incomingLink.IsEnabled = parent?.IsEnabled ?? false;
                }
            }
        }

        activity.IsEnabled = true;
        EnableIncomingLinks(activity);

        var descendants = GetDescendants(activity).DistinctBy(x => x.Id).ToList();

        foreach (var descendant in descendants)
        {
            descendant.IsEnabled = true;
        }

        foreach (var descendant in descendants)
        {
            EnableIncomingLinks(descendant);
        }
    }

    /// <summary>
    /// Needs an attached view to place pasted elements. The selection is cleared, the helper pastes
    /// into the runbook model, and the pasted items are added to the cache. The first pasted
    /// element that resolves to a view model becomes the new selection.
    /// </summary>
    private void OnPaste()
    {
        if (View == null)
        {
            return;
        }

        SelectElements();
        var items = CopyPasteHelper.Paste(Runbook, View).ToList();
        _elements.AddOrUpdate(items);

        var selected = items.Select(x => GetElement(x.Id)).FirstOrDefault();
        SelectedElements = selected == null ? [] : [selected];
        MarkChanged();
    }

    private void OnScaleToFit()
    {
        View?.ScaleToFit();
    }

    /// <summary>
    /// A busy cursor is shown while the element is rendered to a bitmap and placed on the
    /// clipboard.
    /// </summary>
    private void OnScreenShotToClipboard(FrameworkElement? frameworkElement)
    {
        using var _ = ShowBusyCursor();

        var bitmap = frameworkElement!.ConvertToBitmap();
        FileService.CopyImageToClipboard(bitmap);
    }

    /// <summary>
    /// Cancelling the save dialog ends the call before any rendering is done. The bitmap is written
    /// as a single-frame PNG. File errors are shown to the user rather than thrown.
    /// </summary>
    private void OnScreenShotToFile(FrameworkElement? frameworkElement)
    {
        var suggestedFileName = $"{RunbookName}.png";
        var filePath = DialogService.ShowSaveFileDialog(suggestedFileName, "Image File|*.png", ".png");

        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        using var _ = ShowBusyCursor();
        var bitmap = frameworkElement!.ConvertToBitmap();

        try
        {
            using var stream = FileService.CreateFileStream(filePath, FileMode.Create, FileAccess.Write);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
        catch (FileServiceException exception)
        {
            ShowError(exception);
        }
    }

    /// <summary>
    /// Generates code only for the first selected element, and only when it is an activity.
    /// </summary>
    private void OnViewCode()
    {
        try
        {
            if (SelectedElements.FirstOrDefault() is not IActivityViewModel activity)
            {
                return;
            }

            var generator = new PowerShellActivityCodeGenerator(_discoveryService, activity.Model);
            DialogService.ShowPowerShellCodeDialog(generator);
        }
        catch (RunbookStudioException exception)
        {
            ShowError(exception);
        }
    }

    /// <summary>
    /// Returns the name unchanged when it is free. Otherwise it appends " (n)" starting at 1; for
    /// example, "Get-Item" becomes "Get-Item (1)", or "Get-Item (2)" if that is also taken.
    /// Comparison ignores case in the current culture, and the activity's own view model is not
    /// counted.
    /// </summary>
    private string SelectUniqueName(Activity activity)
    {
        EnsureArg.IsNotNull(activity);

        if (NameIsInUse(activity.Name))
        {
            var i = 1;
            var label = $"{activity.Name} ({i})";

            while (NameIsInUse(label))
            {
                i++;
                label = $"{activity.Name} ({i})";
            }

            return label;
        }

        return activity.Name!;

        bool NameIsInUse(string? name)
        {
            return Activities
                .Where(x => !ReferenceEquals(x.Model, activity))
                .Any(x => name.Equals(x.Label, StringComparison.CurrentCultureIgnoreCase));
        }
    }

    /// <summary>
    /// Waits for the activity's view model to appear in `Elements`, then selects it once on the
    /// main thread. Replacing `_autoSelector.Disposable` cancels any earlier pending selection.
    /// </summary>
    private void SelectWhenLoaded(Activity activity)
    {
        _autoSelector.Disposable = Elements.Watch(activity.Id)
            .ObserveOnMainThread()
            .Take(1)
            .Subscribe(change =>
            {
                if (change.Current is IActivityViewModel activityViewModel)
                {
                    SelectedElements = [activityViewModel];
                }
            });
    }

    /// <summary>
    /// Unlike the activity overload, this sets `ActiveElement` directly and then auto-aligns around
    /// the new link.
    /// </summary>
    private void SelectWhenLoaded(ActivityLink link)
    {
        _autoSelector.Disposable = Elements.Watch(link.Id)
            .ObserveOnMainThread()
            .Take(1)
            .Subscribe(change =>
            {
                var activityLinkViewModel = (IActivityLinkViewModel) change.Current;
                ActiveElement = activityLinkViewModel;
                ArrangementHelper.AutoAlign(activityLinkViewModel);
            });
    }
    
    /// <summary>
    /// Emits the activity itself each time any current activity's `Refresh` fires.
    /// </summary>
    private IObservable<IActivityViewModel> WhenAnyActivityRefreshed()
    {
        return Observable.Merge(Activities.Select(x => x.Refresh.Select(_ => x)));
    }
    
    /// <summary>
    /// The setter raises `PropertyChanged` on every assignment, even when the same array is
    /// assigned. Every write therefore reaches the `ActiveElement` and can-execute pipelines.
    /// </summary>
    [NoChangeTracking]
    public object[] SelectedElements
    {
        get => _selectedElements;
        set
        {
            _selectedElements = value;
            this.RaisePropertyChanged();
        }
    }

    public void ClearSelection()
    {
        SelectedElements = [];
    }
}
