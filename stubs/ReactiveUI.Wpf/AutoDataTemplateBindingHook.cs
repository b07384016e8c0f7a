// Stands in for ReactiveUI.WPF's automatic item template: when a binding fills an ItemsControl's
// ItemsSource and the control has no ItemTemplate, ItemTemplateSelector or DisplayMemberPath, each item
// is shown by a ViewModelViewHost bound to it. An item with no view (a model, a string) shows itself.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ReactiveUI;

public class AutoDataTemplateBindingHook : IPropertyBindingHook
{
    public static DataTemplate DefaultItemTemplate { get; } = CreateDefaultItemTemplate();

    public bool ExecuteHook(object? source, object target, Func<IObservedChange<object, object>[]> getCurrentViewModelProperties, Func<IObservedChange<object, object>[]> getCurrentViewProperties, BindingDirection direction)
    {
        var viewProperty = getCurrentViewProperties().LastOrDefault();
        if (viewProperty?.Sender is not ItemsControl itemsControl || viewProperty.GetPropertyName() != nameof(ItemsControl.ItemsSource))
            return true;

        if (itemsControl.ItemTemplate == null && itemsControl.ItemTemplateSelector == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            itemsControl.ItemTemplate = DefaultItemTemplate;

        return true;
    }

    private static DataTemplate CreateDefaultItemTemplate()
    {
        var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
        host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding { Mode = BindingMode.OneWay });
        host.SetBinding(ViewModelViewHost.DefaultContentProperty, new Binding { Mode = BindingMode.OneWay });
        host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        host.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
        var template = new DataTemplate { VisualTree = host };
        template.Seal();
        return template;
    }
}
