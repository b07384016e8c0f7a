// Stands in for ReactiveUI.WPF's BooleanToVisibilityTypeConverter and BooleanToVisibilityHint:
// true shows and false collapses, the other way round with the Inverse hint.
using System.Windows;

namespace ReactiveUI;

[Flags]
public enum BooleanToVisibilityHint
{
    None = 0,
    Inverse = 1,
}

public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
{
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

    public bool TryConvert(object? from, Type toType, object? conversionHint, out object? result)
    {
        if (from is not bool value)
        {
            result = null;
            return false;
        }

        if (conversionHint is BooleanToVisibilityHint hint && hint.HasFlag(BooleanToVisibilityHint.Inverse))
        {
            value = !value;
        }

        result = value ? Visibility.Visible : Visibility.Collapsed;
        return true;
    }
}
