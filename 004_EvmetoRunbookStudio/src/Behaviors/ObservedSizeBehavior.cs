using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Evmeto.RunbookStudio.Behaviors;

/// <summary>
/// Behavior that exposes the heigh and width of the target element into an attached dependency property.
/// </summary>
public class ObservedSizeBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    /// Dependency property to surface the observed <see cref="FrameworkElement"/>'s height as a 
    /// dependency property.
    /// </summary>
    public static readonly DependencyProperty ObservedHeightProperty =
        DependencyProperty.RegisterAttached("ObservedHeight", typeof(double), typeof(ObservedSizeBehavior), new UIPropertyMetadata());

    /// <summary>
    /// Dependency property to surface the observed <see cref="FrameworkElement"/>'s width as a 
    /// dependency property.
    /// </summary>
    public static readonly DependencyProperty ObservedWidthProperty =
        DependencyProperty.RegisterAttached("ObservedWidth", typeof(double), typeof(ObservedSizeBehavior), new UIPropertyMetadata());

    /// <summary>
    /// Overriden event method to hook up additional event handlers when attaching to a target object.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        // Both sizes read 0 until the first SizeChanged event, because the metadata gives no other
        // default.
        AssociatedObject.SizeChanged += AssociatedObjectOnSizeChanged;
    }

    /// <summary>
    /// Overriden event method to tear down additional event handlers when detaching from a target object.
    /// </summary>
    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.SizeChanged -= AssociatedObjectOnSizeChanged;
    }

    private void AssociatedObjectOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
    {
        // The values are set on this behavior instance, not on the element, so bindings must read
        // them from the behavior. NewSize is the laid-out size, not the requested Width or Height.
        SetValue(ObservedHeightProperty, sizeChangedEventArgs.NewSize.Height);
        SetValue(ObservedWidthProperty, sizeChangedEventArgs.NewSize.Width);
    }
}
