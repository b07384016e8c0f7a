/*
 * Wraps an ActivityLink model for the runbook diagram. It copies the model's fields into
 * properties once, then writes each later property change back to the model, mapping the stored
 * LinkStyle to a diagram connection type and back. After input throttling, label edits move the
 * child activity by (0, 1) when a label appears and by (0, -1) when it is cleared. StartCapColor
 * follows the stroke colour of whichever activity ParentActivityId names, through a subscription
 * that is replaced whenever the id changes.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Charts.Primitives;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using Splat;
using Color = System.Windows.Media.Color;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class ActivityLinkViewModel : RunbookElementViewModelBase, IActivityLinkViewModel
{
    /// <summary>
    /// Disposed in Dispose; it holds the parent-colour subscription kept in _parentSelector.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;

    // Observes the state of the parent activity and updates link colours as required.
    private readonly SerialDisposable _parentSelector;

    private readonly IViewModelFactory _viewModelFactory;
    private bool _hasLabel;
    private bool _isConditionEnabled;
    private Color? _startCapColor;
    private string _childActivityId;
    private string _childActivityPoint;
    private ConditionalExpression _condition;
    private DiagramConnectionType _connectionType;
    private LinkStreamType _streamType;
    private LinkType _linkType;
    private string _parentActivityId;
    private string _parentActivityPoint;

    public ActivityLinkViewModel(
        IGraphicalRunbookViewModel runbook,
        ActivityLink model,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(runbook, model, messageService)
    {
        _parentSelector = new SerialDisposable();
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // The initial load raises no change notifications, and the WhenAnyValue pipelines are
        // built only afterwards, so loading alone writes nothing back to the model.
        using (SuppressChangeNotifications())
        {
            ChildActivityId = model.ChildActivity;
            ChildActivityPoint = model.ChildActivityPoint;

            ParentActivityId = model.ParentActivity;
            ParentActivityPoint = model.ParentActivityPoint;

            LinkType = model.LinkType;
            LinkStreamType = model.LinkStreamType;
            Condition = model.Condition;

            // Only Streamline is kept as a distinct style; any other stored style opens as Routed,
            // and Routed is saved back as LinkStyle.RightAngle.
            ConnectionType = model.LinkStyle == LinkStyle.Straight
                                 ? DiagramConnectionType.Streamline
                                 : DiagramConnectionType.Routed;

            // Seeds HasLabel from the loaded label so RepositionLabel compares against the real
            // starting state; otherwise the first edit of an existing label would be treated as a
            // label being added.
            HasLabel = Label.IsNotNullOrEmpty();
        }

        // Skip(1) ignores the current label, and throttling means a burst of typing produces one
        // reposition once input pauses.
        this.WhenAnyValue(x => x.Label)
            .Skip(1)
            .ThrottleUserInput()
            .Subscribe(RepositionLabel);

        // Each Skip(1) below drops the value WhenAnyValue emits on subscription, so the model is
        // only written when a property actually changes later.
        this.WhenAnyValue(x => x.ChildActivityId)
            .Skip(1)
            .BindTo(Model, x => x.ChildActivity);

        this.WhenAnyValue(x => x.ChildActivityPoint)
            .Skip(1)
            .BindTo(Model, x => x.ChildActivityPoint);

        this.WhenAnyValue(x => x.ParentActivityId)
            .Skip(1)
            .BindTo(Model, x => x.ParentActivity);

        this.WhenAnyValue(x => x.ParentActivityPoint)
            .Skip(1)
            .BindTo(Model, x => x.ParentActivityPoint);

        this.WhenAnyValue(x => x.Condition)
            .Skip(1)
            .Subscribe(x => Model.Condition = x);

        this.WhenAnyValue(x => x.LinkType)
            .Skip(1)
            .BindTo(Model, x => x.LinkType);

        this.WhenAnyValue(x => x.LinkStreamType)
            .Skip(1)
            .BindTo(Model, x => x.LinkStreamType);

        // Streamline saves as Straight and Routed as RightAngle, so a link loaded with any other
        // style is saved as RightAngle only once its ConnectionType is changed.
        this.WhenAnyValue(x => x.ConnectionType)
            .Skip(1)
            .Select(x => x == DiagramConnectionType.Streamline ? LinkStyle.Straight : LinkStyle.RightAngle)
            .BindTo(Model, x => x.LinkStyle);

        // No Skip here, so IsConditionEnabled reflects the loaded condition straight away and
        // follows every later reassignment.
        this.WhenAnyValue(x => x.Condition)
            .Subscribe(x => IsConditionEnabled = x.IsEnabled);

        // No Skip here either, so colour tracking starts with the parent that was loaded.
        this.WhenAnyValue(x => x.ParentActivityId)
            .Subscribe(SelectParent);

        _cleanUp = new CompositeDisposable(_parentSelector);
    }

    [NoChangeTracking]
    public bool HasLabel
    {
        get => _hasLabel;
        private set { this.RaiseAndSetIfChanged(ref _hasLabel, value); }
    }

    [NoChangeTracking]
    public bool IsConditionEnabled
    {
        get => _isConditionEnabled;
        set { this.RaiseAndSetIfChanged(ref _isConditionEnabled, value); }
    }

    [NoChangeTracking]
    public Color? StartCapColor
    {
        get => _startCapColor;
        set { this.RaiseAndSetIfChanged(ref _startCapColor, value); }
    }

    public string ChildActivityId
    {
        get => _childActivityId;
        set { this.RaiseAndSetIfChanged(ref _childActivityId, value); }
    }

    public string ChildActivityPoint
    {
        get => _childActivityPoint;
        set { this.RaiseAndSetIfChanged(ref _childActivityPoint, value); }
    }

    public ConditionalExpression Condition
    {
        get => _condition;
        set { this.RaiseAndSetIfChanged(ref _condition, value); }
    }

    public DiagramConnectionType ConnectionType
    {
        get => _connectionType;
        set { this.RaiseAndSetIfChanged(ref _connectionType, value); }
    }

    /// <summary>
    /// A null or empty id returns null without querying the runbook; otherwise the result is
    /// whatever Runbook.GetActivity finds for the id.
    /// </summary>
    public IActivityViewModel GetChild()
    {
        return string.IsNullOrEmpty(ChildActivityId)
                   ? null
                   : Runbook.GetActivity(ChildActivityId);
    }

    public IActivityViewModel GetParent()
    {
        return string.IsNullOrEmpty(ParentActivityId)
                   ? null
                   : Runbook.GetActivity(ParentActivityId);
    }

    public LinkStreamType LinkStreamType
    {
        get => _streamType;
        set { this.RaiseAndSetIfChanged(ref _streamType, value); }
    }

    public LinkType LinkType
    {
        get => _linkType;
        set { this.RaiseAndSetIfChanged(ref _linkType, value); }
    }

    public new ActivityLink Model => (ActivityLink) base.Model;

    public string ParentActivityId
    {
        get => _parentActivityId;
        set { this.RaiseAndSetIfChanged(ref _parentActivityId, value); }
    }

    public string ParentActivityPoint
    {
        get => _parentActivityPoint;
        set { this.RaiseAndSetIfChanged(ref _parentActivityPoint, value); }
    }

    public override void ActivityNameChanged(string oldName, string newName)
    {
        // Reassigning Condition also pushes the rewritten expression into the model and recomputes
        // IsConditionEnabled through the subscriptions in the constructor.
        Condition = ConditionalExpressionHelper.UpdateActivityOutputDataSource(Condition, oldName, newName);
    }

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return _viewModelFactory.CreateTaskViewModel(this);
    }

    public override void RunbookParameterNameChanged(string oldName, string newName)
    {
        Condition = ConditionalExpressionHelper.UpdateRunbookParameterDataSource(Condition, oldName, newName);
    }

    public override string ToString()
    {
        // Shows the label, or the element Id when the label is null or empty.
        return Label.IfNullOrEmpty(Id);
    }

    protected override void Dispose(bool isDisposing)
    {
        _cleanUp.Dispose();
        base.Dispose(isDisposing);
    }

    protected override void OnRemove()
    {
        Runbook.Remove(this);
    }

    private void RepositionLabel(string label)
    {
        // Only a change between having and not having a label moves the child: for example, "" to
        // "Yes" offsets it by (0, 1), "Yes" to "No" moves nothing, and "No" to "" offsets it by
        // (0, -1). With no child activity, nothing moves.
        var hadLabel = HasLabel;
        HasLabel = label.IsNotNullOrEmpty();

        if (!hadLabel && label.IsNotNullOrEmpty())
        {
            GetChild()?.Offset(0, 1);
        }

        if (hadLabel && label.IsNullOrEmpty())
        {
            GetChild()?.Offset(0, -1);
        }
    }

    private void SelectParent(string activityId)
    {
        // When the parent coloring changes, we should update
        if (string.IsNullOrEmpty(activityId))
        {
            // Disposing the old subscription stops colour updates, but StartCapColor keeps the
            // last colour it received.
            _parentSelector.Disposable = Disposable.Empty;
            return;
        }

        // Each change Watch emits for this id yields a fresh StrokeColor stream from its Current
        // element, and Switch drops the previous stream, so colours always come from the latest
        // instance. The changes are observed on the main-thread scheduler, so StartCapColor is set
        // there.
        _parentSelector.Disposable = Runbook.Elements
            .Watch(activityId)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(change => change.Current.WhenAnyValue(x => x.StrokeColor))
            .Switch()
            .BindTo(this, x => x.StartCapColor);
    }
}
