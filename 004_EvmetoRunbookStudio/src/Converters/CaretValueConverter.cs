/*
 * One-way WPF converter that adds one to a number, so a zero-based position displays as one-based.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class CaretValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Offset 0 shows as 1. Numeric strings are parsed with the invariant culture, and null
            // converts to 0 and so shows as 1.
            return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
