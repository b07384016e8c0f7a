/*
 * Wraps routed-event calls for any DependencyObject. A null element throws ArgumentNullException,
 * while an element that is not an IInputElement is silently skipped, so callers can pass arbitrary
 * tree nodes without checking their type.
 */
using System;
using System.Windows;

namespace Evmeto.RunbookStudio.Helpers;

public static class UIElementHelper
{
    public static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
    {
        ArgumentNullException.ThrowIfNull(element);

        if (element is IInputElement inputElement)
        {
            inputElement.AddHandler(routedEvent, handler);
        }
    }

    public static void RaiseEvent(DependencyObject element, RoutedEventArgs e)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (element is not IInputElement inputElement)
        {
            return;
        }

        inputElement.RaiseEvent(e);
    }

    public static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
    {
        ArgumentNullException.ThrowIfNull(element);

        (element as IInputElement)?.RemoveHandler(routedEvent, handler);
    }
}
