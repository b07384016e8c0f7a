// Stands in for ReactiveUI.WPF's change notification of dependency properties, so that ReactiveUI
// bindings and WhenAnyValue see a control's property change (two-way Bind needs it).
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf;

public sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
{
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
        typeof(DependencyObject).IsAssignableFrom(type) && FindDescriptor(type, propertyName) is not null ? 4 : 0;

    public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        ArgumentNullException.ThrowIfNull(sender);
        var descriptor = FindDescriptor(sender.GetType(), propertyName)
            ?? throw new ArgumentException($"{sender.GetType().FullName} has no dependency property {propertyName}.", nameof(propertyName));

        if (beforeChanged)
        {
            return Observable.Never<IObservedChange<object, object?>>();
        }

        return Observable.Create<IObservedChange<object, object?>>(observer =>
        {
            EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
            descriptor.AddValueChanged(sender, handler);
            return () => descriptor.RemoveValueChanged(sender, handler);
        });
    }

    private static DependencyPropertyDescriptor? FindDescriptor(Type type, string propertyName)
    {
        for (var owner = type; owner is not null; owner = owner.BaseType)
        {
            var field = owner.GetField(propertyName + "Property", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            if (field?.GetValue(null) is DependencyProperty property)
            {
                return DependencyPropertyDescriptor.FromProperty(property, type);
            }
        }

        return null;
    }
}
