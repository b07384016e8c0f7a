/*
 * Formats a nullable DateTime as text for ReactiveUI bindings and for one-way WPF bindings. A
 * format string can be passed as the hint or converter parameter, and the output is always
 * culture-invariant.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class DateTimeToStringConverter : BindingTypeConverter<DateTime?, string>, IValueConverter
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        public override bool TryConvert(DateTime? from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            // A missing value counts as success with empty text, so a cleared date binds as blank.
            if (!from.HasValue)
            {
                result = string.Empty;
                return true;
            }

            // A string hint is used as the format. Any non-string hint, null included, falls back
            // to "G".
            var formatString = conversionHint as string ?? "G";

            // The invariant culture keeps the output independent of the machine's regional
            // settings.
            result = from.Value.ToString(formatString, CultureInfo.InvariantCulture);
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime, null included, displays as an empty string.
            if (value is DateTime dateTime && TryConvert(dateTime, parameter, out var result))
            {
                return result;
            }

            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
