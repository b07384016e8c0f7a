using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Infragistics.Controls.Charts;

namespace Evmeto.RunbookStudio.Behaviors;

/// <summary>
/// Behavior for returning the position of the mouse in relation to an <see cref="Infragistics.Controls.Charts.XamDiagram"/>.
/// </summary>
public class MousePositionBehavior : Behavior<XamDiagram>
{
    /// <summary>
    /// Backing store for the mouse position. Used so that the mouse position
    /// can be retrieved and bound.
    /// </summary>
    public static readonly DependencyProperty PositionProperty = 
        DependencyProperty.Register("Position", typeof(Point), typeof(MousePositionBehavior), new(new Point(0, 0)));

    /// <summary>
    /// Gets the curent position of the mouse, relative to the parent <see cref="XamDiagram"/>
    /// </summary>
    /// <remarks>
    /// The out-of-the-box <see cref="XamDiagram"/> does not expose its mouse position, but does
    /// utilize <see cref="PropertyPath"/>s. Therefore we need a tool for 'binding' to its mouse position.
    /// </remarks>
    public Point Position { get => (Point)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

    /// <summary>
    /// Overriden event method to hook up additional event handlers when attaching to a target object.
    /// </summary>
    protected override void OnAttached()
    {
        // Without this handler Position never changes from its default of (0, 0).
        AssociatedObject.MouseMove += AssociatedObjectOnMouseMove;
    }

    /// <summary>
    /// Overriden event method to tear down additional event handlers when detaching from a target object.
    /// </summary>
    protected override void OnDetaching()
    {
        // Unhooking here stops the diagram's MouseMove from calling into a behavior that is no
        // longer attached.
        AssociatedObject.MouseMove -= AssociatedObjectOnMouseMove;
    }

    private void AssociatedObjectOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
    {
        var localMousePosition = mouseEventArgs.GetPosition(AssociatedObject);

        // GetPosition gives a point relative to the diagram's viewport; this converts it into the
        // diagram's world coordinates before publishing it.
        var position = AssociatedObject.ViewportToWorld(localMousePosition);

        Position = position;
    }
}
