/*
 * Translates between the text "Yes"/"No" and bool for two binding systems. ReactiveUI bindings use
 * TryConvert to go from string to bool. WPF bindings use the IValueConverter pair, where Convert
 * also goes string to bool and ConvertBack turns a bool back into "Yes" or "No".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class BoolToYesNoConverter : BindingTypeConverter<string, bool>, IValueConverter
    {
        private const string YesString = "Yes";
        private const string NoString = "No";

        /// <summary>
        /// Preferred makes ReactiveUI choose this converter ahead of lower-affinity ones for
        /// string-to-bool bindings.
        /// </summary>
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// The match ignores case, so "yes" gives true and "NO" gives false. Any other text, null
        /// included, sets false and returns false, so the caller can tell "No" apart from
        /// unrecognised input.
        /// </summary>
        public override bool TryConvert(string from, object conversionHint, out bool result)
        {
            if (YesString.Equals(from, StringComparison.OrdinalIgnoreCase))
            {
                result = true;
                return true;
            }

            if (NoString.Equals(from, StringComparison.OrdinalIgnoreCase))
            {
                result = false;
                return true;
            }

            result = false;
            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value or unrecognised text gives false instead of a binding error.
            if (value is string stringValue && TryConvert(stringValue, parameter, out var result))
            {
                return result;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool, null included, comes back as "No".
            if (value is bool boolResult && boolResult)
            {
                return YesString;
            }

            return NoString;
        }
    }
}
