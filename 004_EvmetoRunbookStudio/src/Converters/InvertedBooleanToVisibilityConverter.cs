/*
 * Turns a bool into Visibility the opposite way from the standard converter: true hides the
 * element, false shows it. ConvertBack reverses the mapping.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool bValue)
            {
                // Collapsed removes the element from layout, so it frees its space rather than
                // only hiding it.
                return bValue ? Visibility.Collapsed : Visibility.Visible;
            }
            // Null or non-bool values default to showing the element.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Collapsed maps back to true. Visible and Hidden both give false.
            if (value is Visibility visibilityValue)
            {
                return visibilityValue == Visibility.Collapsed;
            }

            // A value that is not a Visibility maps back to true.
            return true;
        }
    }
}
