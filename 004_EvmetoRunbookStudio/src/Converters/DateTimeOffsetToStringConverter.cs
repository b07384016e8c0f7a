/*
 * Formats a nullable DateTimeOffset as text for ReactiveUI bindings and for one-way WPF bindings.
 * A format string can be passed as the hint or converter parameter, and the output is always
 * culture-invariant.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class DateTimeOffsetToStringConverter : BindingTypeConverter<DateTimeOffset?, string>, IValueConverter
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        public override bool TryConvert(DateTimeOffset? from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            // A missing value counts as success with empty text, so a cleared date shows blank
            // instead of keeping the old text.
            if (!from.HasValue)
            {
                result = string.Empty;
                return true;
            }

            // A string hint is used as the format, for example "yyyy-MM-dd". Null or non-string
            // hints fall back to "G", the general date and long time pattern.
            var formatString = conversionHint as string ?? "G";

            // The invariant culture keeps the output the same whatever the user's regional
            // settings are.
            result = from.Value.ToString(formatString, CultureInfo.InvariantCulture);
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTimeOffset, null included, displays as an empty string.
            if (value is DateTimeOffset dateTimeOffset && TryConvert(dateTimeOffset, parameter, out var result))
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
