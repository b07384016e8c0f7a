/*
 * One-way WPF converter that wraps a Color in a new SolidColorBrush, passes null through, and
 * throws for any other input type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Evmeto.RunbookStudio.Converters
{
    public class ColorToSolidColorBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null colour yields no brush, so the target falls back to its default.
                return null;
            }

            if (value is Color color)
            {
                // Each call creates a new, separate brush.
                return new SolidColorBrush(color);
            }

            var type = value.GetType();
            // The message carries only the short type name, for example "Unsupported type
            // [String]".
            throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
