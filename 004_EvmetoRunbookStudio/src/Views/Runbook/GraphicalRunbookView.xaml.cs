/*
 * Shows a runbook as an Infragistics diagram and turns the user's diagram actions into view model
 * calls. The constructor takes the view model from the DataContext and forwards the diagram's
 * selection to it. On activation it binds the title, nodes, links, drag mode, zoom, validation
 * counts, canvas loading and menu commands, and all of these are disposed on deactivation. The
 * view also sets itself as the view model's View. Diagram events for connecting, adding, removing
 * and built-in commands are cancelled or redirected, so the bound Activities and Links collections
 * decide what is drawn.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using FluentValidation;
using FluentValidation.Results;
using Infragistics.Collections;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Menus;
using Infragistics.Windows.Controls.Events;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class GraphicalRunbookView : GraphicalRunbookViewBase, IGraphicalRunbookView
{
    public GraphicalRunbookView()
    {
        InitializeComponent();
        // A DataContext that is not a GraphicalRunbookViewModel leaves ViewModel null, which is
        // why most handlers below use ViewModel?. or return early.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as GraphicalRunbookViewModel;
        // Each change of the diagram's selection is passed on as the view model's selection.
        Diagram.SelectedItems.CollectionChanged += (_, _) => ViewModel?.SelectedElements = Diagram.SelectedItems.Select(x => x.Content).ToArray();
        // Everything added to cleanUp is disposed when the view deactivates and is wired again on
        // the next activation.
        this.WhenActivated(cleanUp =>
        {
            // Each non-null view model that arrives is given this view as its View.
            _ = this.WhenAnyValue(x => x.ViewModel).WhereNotNull()
                .Subscribe(viewModel => { viewModel.View = this; })
                .DisposeWith(cleanUp);

            this.OneWayBind(ViewModel, vm => vm.RunbookName, v => v.TitleTextBlock.Text)
                .DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.Activities, v => v.Diagram.ItemsSource)
                .DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.Links, v => v.Diagram.ConnectionsSource)
                .DisposeWith(cleanUp);
            // IsPanning true makes a plain drag pan the canvas, and false makes it draw a
            // selection box.
            this.OneWayBind(ViewModel, vm => vm.IsPanning, v => v.Diagram.DefaultDragInteraction,
                    x => x ? DiagramDragInteraction.Pan : DiagramDragInteraction.BoxSelect)
                .DisposeWith(cleanUp);

            // This is marshalled to the main thread because the handler sets visibility and text
            // on UI elements.
            _ = this.WhenAnyValue(x => x.ViewModel.ValidationResult)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(OnValidationStatusChanged)
                .DisposeWith(cleanUp);

            // Loaded events that arrive within 100 ms of each other collapse into one
            // OnCanvasLoaded call, made on the main thread after the burst ends.
            _ = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => Canvas.Loaded += h, h => Canvas.Loaded -= h)
                .Throttle(TimeSpan.FromMilliseconds(100), RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => OnCanvasLoaded())
                .DisposeWith(cleanUp);

            // This binding is two-way, so ScaleToFit's zoom changes also reach the view model.
            this.Bind(ViewModel, vm => vm.ZoomLevel, v => v.Diagram.ZoomLevel)
                .DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.EnableSelectMode, v => v.SelectButton).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.EnablePanMode, v => v.PanButton).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignLeft, v => v.AlignLeftMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignCenter, v => v.AlignCenterMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignRight, v => v.AlignRightMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignTop, v => v.AlignTopMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignMiddle, v => v.AlignMiddleMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AlignBottom, v => v.AlignBottomMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.DistributeHorizontally, v => v.DistributeHorizontallyMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.DistributeVertically, v => v.DistributeVerticallyMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.Enable, v => v.EnableMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.Disable, v => v.DisableMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.ViewCode, v => v.ViewCodeMenuItem).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.AddFavorite, v => v.AddFavoriteMenuItem).DisposeWith(cleanUp);
            // A screenshot is taken of the diagram.
            this.BindCommand(ViewModel, vm => vm.ScreenShotToFile, v => v.ScreenShotToFileMenuItem, Observable.Return(Diagram)).DisposeWith(cleanUp);
            // Like the file screenshot, this passes the Diagram control itself as the command
            // parameter.
            this.BindCommand(ViewModel, vm => vm.ScreenShotToClipboard, v => v.ScreenShotToClipboardMenuItem, Observable.Return(Diagram)).DisposeWith(cleanUp);
        });
        // The context menu gets the view's name scope so names declared in the view also resolve
        // from the menu, which is not part of the view's visual tree.
        NameScope.SetNameScope(RunbookContextMenu, NameScope.GetNameScope(this));

    }

    /// <summary>
    /// Returns a world-coordinate point for placing a new item, based on the cursor when it is
    /// inside the diagram and on a random point otherwise.
    /// </summary>
    public Point GetDropPosition()
    {
        Point mousePosition = System.Windows.Input.Mouse.GetPosition(Diagram);
        // A cursor at or beyond the left or top edge, including a zero coordinate, falls through
        // to the random placement.
        if ((mousePosition.X > 0) && (mousePosition.Y > 0))
        {
            var windowRect = Diagram.ViewportRect;
            // Only X is clamped: a cursor right of the viewport is moved to 300 pixels left of its
            // right edge, while Y is kept as is.
            if (windowRect.Width < mousePosition.X)
            {
                // Drop activity to the left of the dialog if it is being pasted from the menu.
                mousePosition = new Point(windowRect.Width - 300, mousePosition.Y);
            }

            return Diagram.ViewportToWorld(mousePosition);
        }

        var defaultPointWindowRect = Diagram.ViewportRect;

        var rnd = new Random();
        // Random.Next excludes its upper bound, so an 800x600 viewport gives x in 100..699 and y
        // in 100..499, and a viewport narrower than 200 always gives 100.
        var x = rnd.Next(100, (int) Math.Max(100, defaultPointWindowRect.Width - 100));
        var y = rnd.Next(100, (int) Math.Max(100, defaultPointWindowRect.Height - 100));
        mousePosition = new Point(x, y);
        return Diagram.ViewportToWorld(mousePosition);
    }

    /// <summary>
    /// Finds the diagram node whose Content equals the given activity and returns its rendered
    /// size, or Size.Empty when no node matches, so callers must check IsEmpty.
    /// </summary>
    public Size GetSize(IActivityViewModel activity)
    {
        var activityNode = Diagram.Items.OfType<DiagramNode>().FirstOrDefault(x => x.Content.Equals(activity));
        return activityNode is not null
            ? new Size(activityNode.ActualWidth, activityNode.ActualHeight)
            : Size.Empty;
    }

    public Rect WindowRect => (Diagram?.WindowRect) ?? Rect.Empty;

    public void ScaleToFit()
    {
        // An empty diagram has nothing to fit, so the zoom is left unchanged.
        if (Diagram.Items.Count == 0)
        {
            return;
        }
        
        // The zoom set here and the reduction below flow back to the view model through the
        // two-way ZoomLevel binding.
        Diagram.ScaleToFit();

        // Rendering issues when automatically setting windowrect (used to start the activity) to a scaled 
        // portion of the screen. Reducing the zoom level by 10% resolved this in all cases.
        Diagram.ZoomLevel -= .1;
    }


    /// <summary>
    /// After an activity node is dragged, each connection attached to it is re-routed; the four
    /// direction tests are separate ifs, so every test is checked against the connection's current
    /// state.
    /// </summary>
    private void ActivityMoved(object sender, DiagramNodeMovedEventArgs e)
    {
        if (e.Node.Content is not IActivityViewModel)
        {
            return;
        }

        var connections = Diagram.GetConnections(e.Node);
        foreach (var diagramConnection in connections)
        {
            if (diagramConnection.IsPointingRight())
                diagramConnection.AdjustPointingRight();
            if (diagramConnection.IsPointingLeft())
                diagramConnection.AdjustPointingLeft();
            if (diagramConnection.IsPointingUp())
                diagramConnection.AdjustPointingUp();
            if (diagramConnection.IsPointingDown())
                diagramConnection.AdjustPointingDown();
        }
    }

    /// <summary>
    /// Copy, cut and delete are enabled only with at least one selected element; with no view model
    /// the lifted comparison 0 &lt; null is false.
    /// </summary>
    private void CanExecuteCopy(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        => e.CanExecute = 0 < ViewModel?.SelectedElements.Length;

    private void CanExecuteCut(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        => e.CanExecute = 0 < ViewModel?.SelectedElements.Length;

    private void CanExecuteDelete(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        => e.CanExecute = 0 < ViewModel?.SelectedElements.Length;

    /// <summary>
    /// Paste follows the view model's IsPasteAllowed flag and is disabled when there is no view
    /// model.
    /// </summary>
    private void CanExecutePaste(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        => e.CanExecute = ViewModel?.IsPasteAllowed ?? false;

    /// <summary>
    /// A right-click leaves only the clicked item selected so the context menu acts on it, and the
    /// constructor's selection handler passes the change on to the view model.
    /// </summary>
    private void DiagramItemPreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Diagram.SelectedItems.Clear();

        if (sender is DiagramItem item)
            item.IsSelected = true;
    }

    /// <summary>
    /// Clicking empty canvas clears the selection and shows the task screen in place of an
    /// element's details.
    /// </summary>
    private void OnCanvasLeftMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ViewModel?.ClearSelection();
        ViewModel?.ShowTaskScreen();
    }

    /// <summary>
    /// The first load marks the canvas as loaded and fits the content. A later load restores the
    /// view model's stored window position but keeps the diagram's current size; for example,
    /// stored (250,120) with a 900x500 window gives Rect(250,120,900,500).
    /// </summary>
    private void OnCanvasLoaded()
    {
        if (ViewModel == null)
        {
            return;
        }
        
        if (ViewModel.IsCanvasLoaded)
        {
            // With no stored window rect, the diagram keeps whatever position it already has.
            if (ViewModel.WindowRect.IsEmpty)
            {
                return;
            }
            
            var windowTopLeft = new Point(ViewModel.WindowRect.X, ViewModel.WindowRect.Y);

            var newRect = new Rect(windowTopLeft, Diagram.WindowRect.Size);
            Diagram.WindowRect = newRect;
        }
        else
        {
            ViewModel.IsCanvasLoaded = true;
            ScaleToFit();
        }
    }

    private void OnContextMenuOpening(object sender, OpeningEventArgs e)
    {
        if (sender is XamContextMenu contextMenu)
        {
            // The view model may add, remove or enable menu items before the menu is shown.
            ViewModel?.UpdateContextMenu(contextMenu);
        }
    }

    /// <summary>
    ///     Validates connections when they are created. Links may only be added between activities (not to empty canvas,
    ///     comments, etc.), links without a start may not be created.
    /// </summary>
    private void OnDiagramConnectionConnected(object sender, DiagramConnectionConnectedEventArgs e)
    {
        var connection = e.Connection;
        
        if (ViewModel == null || connection is null)
        {
            return;
        }

        // An existing link had one of its ends dragged, so the endpoint on the handle's side is
        // updated on the link view model.
        if (connection.Content is IActivityLinkViewModel link)
        {
            // Connection destination
            if (e.NewNode?.Content is not IActivityViewModel connectedActivity)
            {
                // An end dropped anywhere other than an activity removes the whole link.
                ViewModel.Remove(link);
                return;
            }

            // Connection source
            if (e.ConnectionHandleType == DiagramConnectionHandleType.From)
            {
                // The From handle rewires the parent side, and any other handle rewires the child
                // side, together with the connection point name on the new node.
                link.ParentActivityId = connectedActivity.Id;
                link.ParentActivityPoint = e.NewNodeConnectionPointName;
            }
            else
            {
                link.ChildActivityId = connectedActivity.Id;
                link.ChildActivityPoint = e.NewNodeConnectionPointName;
            }

            // The link is kept and selected only if the view model accepts the rewired ends;
            // otherwise it is removed and nothing stays selected.
            if (ViewModel.IsValidLink(link))
            {
                // Put new activities into editing mode
                ViewModel.SelectElements(new []{link});
            }
            else
            {
                ViewModel.Remove(link);
                ViewModel.ClearSelection();
            }

            return;
        }

        // A new connection drawn from a node becomes a link through CreateActivityLink only when
        // it ends on an activity. The drawn connection is collapsed in every case, and the parent
        // may be null when the start node's content is not an activity.
        if (e.NewNode?.Content is IActivityViewModel newActivity)
        {
            var parentActivityViewModel = e.Connection.StartNode?.Content as IActivityViewModel;
            // Supplies a child connection point even when the diagram left the end point name
            // empty.
            var childConnectionPoint = ResolveChildConnectionPointName(connection);

            ViewModel.CreateActivityLink(parentActivityViewModel, newActivity, connection.StartNodeConnectionPointName, childConnectionPoint);
        }
        
        // Hide the 'floating' connection which has been dropped on empty canvas
        connection.Visibility = System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    ///     Prevents the starting point of a link being dragged. Normally you would create an activity, then connect links.
    ///     In line with no link without a start, conenctions can only be moved from the new node.
    /// </summary>
    private void OnDiagramConnectionConnecting(object sender, DiagramConnectionConnectingEventArgs e)
    {
        // Only a drag of an existing link's From handle is cancelled; To handles and connections
        // without link content proceed.
        var connection = e.Connection;
        if (connection is null)
        {
            return;
        }

        if (connection.Content is not IActivityLinkViewModel)
        {
            return;
        }

        if (e.ConnectionHandleType != DiagramConnectionHandleType.From)
        {
            return;
        }

        e.Cancel = true;
    }

    /// <summary>
    ///     Prevents links between two lines, which is not valid. Only links with no start can be moved.
    /// </summary>
    private void OnDiagramConnectionMoving(object sender, DiagramConnectionMovingEventArgs e) 
        => e.Cancel = true;

    /// <summary>
    ///     Manages adding new items to the diagram control. Nodes are added if we add an activity or comment, but
    ///     the diagram links are between node connection points, not nodes. Added activities are also created
    ///     with no position, meaning they appear at 0,0.
    /// </summary>
    private void OnDiagramItemAded(object sender, DiagramItemAddingEventArgs e)
    {
        // Every node the diagram tries to add by itself is rejected, while connections are let
        // through so the connected handler can turn them into links.
        e.Cancel = e.Item is DiagramNode;
    }

    /// <summary>
    ///     Runs a remove command instead of the diagram handling the deletion, since the shape is bound to ViewModel data.
    /// </summary>
    private void OnDiagramItemRemoving(object sender, DiagramItemRemovingEventArgs e)
    {
        // Items whose content is not a runbook element fall back to the diagram's own removal.
        if(e.Item.Content is not IRunbookElementViewModel runbookElement)
        {
            return;
        }
        
        // No removal conformation required on graphical view
        runbookElement.Remove.Execute().Subscribe();
        // The diagram's own deletion is cancelled because the element's Remove command takes its
        // place.
        e.Cancel = true;
    }

    /// <summary>
    /// ReactiveCommand.Execute returns a cold observable, so the Subscribe call is what runs each
    /// of these four commands.
    /// </summary>
    private void OnExecuteCopy(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        => ViewModel?.Copy.Execute(Unit.Default).Subscribe().Dispose();

    private void OnExecutePaste(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        => ViewModel?.Paste.Execute(Unit.Default).Subscribe().Dispose();

    private void OnExecuteCut(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        => ViewModel?.Cut.Execute(Unit.Default).Subscribe().Dispose();

    private void OnExecuteDelete(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        => ViewModel?.Delete.Execute(Unit.Default).Subscribe().Dispose();

    /// <summary>
    ///     Allows the view model to intercept built-in commands
    /// </summary>
    private void OnExecuteDiagramCommand(object sender, DiagramCommandExecutingEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        // The five names below are handled by the view model and cancelled in the diagram; any
        // other command keeps the diagram's default behaviour. InvokeCommand runs a command only
        // when it can execute, but e.Cancel is set either way.
        var commandName = e.Command.Name;

        switch (commandName)
        {
            case "Copy":
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.Copy);
                e.Cancel = true;
                break;
            case "Cut":
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.Cut);
                e.Cancel = true;
                break;
            case "Delete":
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.Delete);
                e.Cancel = true;
                break;

            case "Paste":
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.Paste);
                e.Cancel = true;
                break;

            case "SelectAll":
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.SelectAll);
                e.Cancel = true;
                break;
        }
    }

    private void OnScaleToFit(object sender, System.Windows.RoutedEventArgs e) 
        => ScaleToFit();

    /// <summary>
    /// Counts only Error and Warning severities, so Info results are ignored. A zero count hides
    /// its panel, one uses the singular text, and for example 3 errors shows "3 Errors".
    /// </summary>
    private void OnValidationStatusChanged(ValidationResult validationResult)
    {
        var errorCount = validationResult.Errors.Count(error => error.Severity == Severity.Error);
        switch (errorCount)
        {
            case 0:
                Errors.Visibility = System.Windows.Visibility.Collapsed;
                ErrorCount.Text = "0 Errors";
                break;
            case 1:
                Errors.Visibility = System.Windows.Visibility.Visible;
                ErrorCount.Text = "1 Error";
                break;
            default:
                Errors.Visibility = System.Windows.Visibility.Visible;
                ErrorCount.Text = $"{errorCount} Errors";
                break;
        }

        var warningCount = validationResult.Errors.Count(error => error.Severity == Severity.Warning);
        switch (warningCount)
        {
            case 0:
                Warnings.Visibility = System.Windows.Visibility.Collapsed;
                WarningCount.Text = "0 Warnings";
                break;
            case 1:
                Warnings.Visibility = System.Windows.Visibility.Visible;
                WarningCount.Text = "1 Warning";
                break;
            default:
                Warnings.Visibility = System.Windows.Visibility.Visible;
                WarningCount.Text = $"{warningCount} Warnings";
                break;
        }
    }

    /// <summary>
    /// Workaround for a Diagram failing to set the end node connection point if starting on a non-standard connection point (right click + drag).
    /// This allows the user to drag a point to nothing, then return to a suitable connection point to complete the connection.
    /// </summary>
    private static string ResolveChildConnectionPointName(DiagramConnection connection)
    {
        // An end point name set by the diagram is used as is; otherwise the side opposite the
        // start point is used, so "Right" gives "Left", and an unknown start point gives an empty
        // string.
        if (connection.EndNodeConnectionPointName.IsNotNullOrEmpty())
        {
            return connection.EndNodeConnectionPointName;
        }

        return connection.StartNodeConnectionPointName switch
        {
            "Left" => "Right",
            "Top" => "Bottom",
            "Right" => "Left",
            "Bottom" => "Top",
            _ => string.Empty
        };
    }
}
