/*
 * One-way WPF converter that subtracts a fixed Reduction from a bound height, for example to leave
 * room for a header.
 */
using System;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class ReduceHeightConverter : IValueConverter
    {
        /// <summary>
        /// Reduction defaults to 0, which leaves the height unchanged.
        /// </summary>
        public double Reduction { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value is double currentHeight)
            {
                // A height of 300 with Reduction 40 gives 260. Nothing clamps the result, so 30
                // with Reduction 40 gives -10.
                return currentHeight - Reduction;
            }

            // Non-double input, null included, gives 0.0.
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
