// Stands in for Microsoft.Xaml.Behaviors.Wpf's Behavior<T>: a dependency object that is attached
// to one element of type T (AssociatedObject), with OnAttached and OnDetaching for subclasses.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior<T> : DependencyObject
    where T : DependencyObject
{
    protected T AssociatedObject { get; private set; } = null!;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, AssociatedObject))
        {
            return;
        }

        if (AssociatedObject is not null)
        {
            throw new InvalidOperationException("The behavior is already attached to another element.");
        }

        AssociatedObject = dependencyObject as T
            ?? throw new InvalidOperationException($"The behavior can only be attached to a {typeof(T).Name}.");
        OnAttached();
    }

    public void Detach()
    {
        if (AssociatedObject is null)
        {
            return;
        }

        OnDetaching();
        AssociatedObject = null!;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
}
