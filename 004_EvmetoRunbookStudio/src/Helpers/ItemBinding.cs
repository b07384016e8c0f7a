/*
 * Holds a binding, the dependency property it targets and optional type filters on the item
 * container and the data item; CanApply checks these before the binding is used.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Helpers;

public class ItemBinding
{
    public System.Windows.Data.Binding? Binding { get; set; }

    public Type? SourceType { get; set; }

    public Type? TargetContainerType { get; set; }

    public DependencyProperty? TargetProperty { get; set; }

    /// <summary>
    /// An unset filter, or a null container or item, passes its check; only a missing Binding or
    /// TargetProperty, or a failed type test, rejects.
    /// </summary>
    internal bool CanApply(DependencyObject? container, object? item)
    {
        if (TargetProperty is null || Binding is null)
        {
            return false;
        }

        if (container is not null && TargetContainerType is not null && !TargetContainerType.IsInstanceOfType(container))
        {
            return false;
        }

        if (item is not null && SourceType is not null && !SourceType.IsInstanceOfType(item))
        {
            return false;
        }

        return true;
    }
}
