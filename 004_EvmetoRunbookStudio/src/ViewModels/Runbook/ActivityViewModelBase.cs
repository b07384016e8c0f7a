/*
 * Supplies the shared state and behavior of runbook activities: position, checkpoint flag,
 * label-change handling and navigation of the graph. Structural queries such as children, parents,
 * siblings, links, size and root status are answered by the owning runbook instead of being stored
 * here. The constructor loads model values with notifications suppressed. It then wires
 * subscriptions that write later changes back: IsCheckpoint at once, Position after throttling,
 * and label renames to the runbook so that output data sources using the old name are updated.
 */
using System.Reactive.Linq;
using System.Windows;

using ReactiveUI;

using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;


namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public abstract class ActivityViewModelBase : RunbookElementViewModelBase, IActivityViewModel
{
    private bool _isEnableAllowed;
    private bool _exceptionsToErrors;
    private bool _isCheckpoint;
    private Point _position;
    protected ActivityViewModelBase(IGraphicalRunbookViewModel runbook, Activity model, IMessageService messageService)
        : base(runbook, model, messageService)
    {
        using (SuppressChangeNotifications())
        {
            // NOTE: Initializing these values to prevent the
            // raising of the property changed events to the GUI
            // during the creation of the object. The GUI is
            // therefore only notified of the changes due to the
            // settings of the bindings. These bindings make
            // sure the object is saved to the svr persepctive.
            //
            IsCheckpoint = model.IsCheckpoint;
            Position = new Point(model.Position.X, model.Position.Y);
            _savedName = model.Name;
        }

        // Skip(1) drops the value present at subscription, so only real renames reach
        // OnLabelChanged; _savedName carries the previous label between calls. Example: starting
        // from a saved name "A", renaming to "B" then "C" calls OnLabelChanged("A", "B") then
        // ("B", "C").
        this.WhenAnyValue(x => x.Label)
            .ThrottleUserInput()
            .Skip(1)
            .Subscribe(x =>
            {
                OnLabelChanged(_savedName, x);
                _savedName = x;
            });

        this.WhenAnyValue(x => x.IsCheckpoint)
            .Skip(1)
            .BindTo(Model, x => x.IsCheckpoint);

        // Skip comes before the throttle, so the initial position is dropped outright; later
        // changes reach the model only as the throttled value.
        this.WhenAnyValue(x => x.Position)
            .Skip(1)
            .ThrottleUserInput()
            .Subscribe(x => model.Position = new Position(x.X, x.Y));
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this empty string is always replaced
    /// by model.Name during construction.
    /// </summary>
    private string _savedName = string.Empty;

    [NoChangeTracking]
    public Uri Icon { get; set; }

    [NoChangeTracking]
    public bool IsEnableAllowed
    {
        get => _isEnableAllowed;
        protected set => this.RaiseAndSetIfChanged(ref _isEnableAllowed, value);
    }

    [NoChangeTracking]
    public string IconToolTip { get; set; } = string.Empty;

    protected override void OnRemove()
    {
        Runbook.Remove(this);
    }

    public virtual void AddToFavorites()
    {
    }

    public IEnumerable<IActivityViewModel> Children => Runbook.GetChildren(this);

    public bool ExceptionsToErrors
    {
        get => _exceptionsToErrors;
        set => this.RaiseAndSetIfChanged(ref _exceptionsToErrors, value);
    }

    public IEnumerable<IActivityViewModel> GetAncestors()
    {
        return Runbook.GetAncestors(this);
    }

    public virtual LinkType GetDefaultLinkType()
    {
        return LinkType.Sequence;
    }

    public IEnumerable<IActivityLinkViewModel> GetIncomingLinks()
    {
        return Runbook.GetIncomingLinks(this);
    }

    public IEnumerable<IActivityLinkViewModel> GetOutoingLinks(string connectionPoint = null)
    {
        return Runbook.GetOutgoingLinks(this, connectionPoint);
    }

    public IEnumerable<IActivityViewModel> GetSiblings()
    {
        return Runbook.GetSiblings(this);
    }

    public bool IsCheckpoint
    {
        get => _isCheckpoint;
        set => this.RaiseAndSetIfChanged(ref _isCheckpoint, value);
    }

    public bool IsRoot => Runbook.IsRootActivity(Model);

    public bool HasPipelineFrom(IActivityViewModel ancestor)
    {
        return Runbook.HasPipelineFrom(ancestor, this);
    }

    public IEnumerable<SmartOutput> ListOutputs()
    {
        // Only smart activities carry a design schema with outputs; any other model yields an
        // empty sequence.
        var smartActivity = Model as Shared.Models.SmartActivity;
        if (smartActivity is null)
        {
            return Enumerable.Empty<SmartOutput>();
        }
        
        var activitySchema = smartActivity.Design;
            
        return activitySchema.Outputs;
    }

    /// <summary>
    /// Hides the base Model with a cast to Activity, matching the Activity model the constructor
    /// takes.
    /// </summary>
    public new Activity Model => (Activity)base.Model;

    public void MoveTo(double x, double y)
    {
        Position = new Point(x, y);
    }

    public void Offset(double offsetX, double offsetY)
    {
        // Moves relative to the current position: (10, 20) offset by (5, -5) becomes (15, 15).
        // Like MoveTo, it only changes Position, which then reaches the model through the
        // throttled subscription.
        Position = new Point(Position.X + offsetX, Position.Y + offsetY);
    }

    public IEnumerable<IActivityViewModel> Parents => Runbook.GetParents(this);

    public Point Position
    {
        get => _position;
        set => this.RaiseAndSetIfChanged(ref _position, value);
    }

    public Size Size => Runbook.GetSize(this);

    public abstract string Name { get; }

    public override string ToString()
    {
        return $"{Label} ({Id})";
    }

    protected virtual void OnLabelChanged(string oldName, string newName)
    {
        Runbook.UpdateActivityOutputDataSources(oldName, newName);
    }
}
