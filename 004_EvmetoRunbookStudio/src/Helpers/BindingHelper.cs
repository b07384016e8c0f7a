using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Helpers;

public static class BindingHelper
{
    /// <summary>
    /// True when the property has a binding of any kind (single, multi or priority) on the target.
    /// </summary>
    public static bool HasBinding(DependencyObject target, DependencyProperty property)
    {
        return BindingOperations.GetBindingBase(target, property) != null;
    }
}
