/*
 * Shows any enum value as the description text from EnumHelper, for both ReactiveUI and WPF
 * bindings. Values it cannot handle pass through unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Evmeto.RunbookStudio.Shared.Helpers;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class EnumDescriptionValueConverter : BindingTypeConverter<Enum, string>, System.Windows.Data.IValueConverter
    {
        public override int GetAffinityForObjects()
        {
            // Preferred makes ReactiveUI use this converter for every enum-to-string binding that
            // does not have a more specific converter.
            return Preferred;
        }

        public override bool TryConvert(Enum from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            // A null enum fails with empty text, so ReactiveUI treats the binding as not
            // converted.
            if (from == null)
            {
                result = String.Empty;
                return false;
            }

            result = EnumHelper.GetEnumDescription(from);
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum enumValue && TryConvert(enumValue, parameter, out var result))
            {
                return result;
            }

            // When the value is not an enum, it is returned as given, so the binding shows its
            // default text.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns the value unchanged, so two-way bindings write back the shown
            // value without mapping it.
            return value;
        }
    }
}
