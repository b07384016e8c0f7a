// Stands in for ReactiveUI's typed BindingTypeConverter<TFrom, TTo> (newer than 20.1.1): a typed
// base that ReactiveUI 20.1.1 uses through its untyped IBindingTypeConverter.
using System.Diagnostics.CodeAnalysis;

namespace ReactiveUI;

public abstract class BindingTypeConverter<TFrom, TTo> : IBindingTypeConverter
{
    /// <summary>The affinity of a converter that should win over other typed converters.</summary>
    protected const int Preferred = 10;

    public abstract int GetAffinityForObjects();

    public abstract bool TryConvert(TFrom? from, object? conversionHint, [NotNullWhen(true)] out TTo? result);

    /// <summary>
    /// ReactiveUI 20.1.1's EqualityTypeConverter claims 100 for every assignable pair, so a typed
    /// converter's own affinity is put above it, as the typed converters expect to win.
    /// </summary>
    int IBindingTypeConverter.GetAffinityForObjects(Type fromType, Type toType)
    {
        var affinity = GetAffinityForObjects();
        return affinity > 0 && typeof(TFrom).IsAssignableFrom(fromType) && toType.IsAssignableFrom(typeof(TTo)) ? 100 + affinity : 0;
    }

    /// <summary>Converts an untyped value: one that is not a TFrom (nor a null TFrom) fails.</summary>
    public bool TryConvertTyped(object? from, object? conversionHint, out object? result)
    {
        if ((from is TFrom || (from is null && default(TFrom) is null)) && TryConvert((TFrom?)from, conversionHint, out var converted))
        {
            result = converted;
            return true;
        }

        result = null;
        return false;
    }

    bool IBindingTypeConverter.TryConvert(object? from, Type toType, object? conversionHint, out object? result) =>
        TryConvertTyped(from, conversionHint, out result);
}
