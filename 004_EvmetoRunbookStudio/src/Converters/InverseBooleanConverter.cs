/*
 * One-way WPF converter that negates a bool. It refuses input of any other type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not bool boolValue)
            {
                // Null and non-bool values throw ArgumentException. The binding needs a real bool
                // source.
                throw new ArgumentException("Value is not a bool");
            }

            return !boolValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
