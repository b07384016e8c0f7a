/*
 * ReactiveUI binding converter from bool? to bool; null becomes false, and the conversion never
 * fails.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.Helpers;

internal sealed class NullableBoolToBoolTypeConverter : BindingTypeConverter<bool?, bool>
{
    public override int GetAffinityForObjects()
    {
        return 2;
    }

    public override bool TryConvert(bool? from, object? conversionHint, out bool result)
    {
        result = from.GetValueOrDefault();
        return true;
    }
}
