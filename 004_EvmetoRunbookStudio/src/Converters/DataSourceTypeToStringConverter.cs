/*
 * Shows a DataSourceType as its description text, via ReactiveUI's TryConvert and a one-way WPF
 * Convert that calls it. Values of any other type show as an empty string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class DataSourceTypeToStringConverter : BindingTypeConverter<DataSourceType, string>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter parameter is passed on as the hint, but TryConvert does not use it.
            if (value is DataSourceType dataSourceType && TryConvert(dataSourceType, parameter, out var result))
            {
                return result;
            }

            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override int GetAffinityForObjects()
        {
            // Preferred makes ReactiveUI pick this converter for DataSourceType-to-string
            // bindings.
            return Preferred;
        }

        public override bool TryConvert(DataSourceType from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            // Conversion always succeeds. A null description from DataSourceTypeHelpers becomes an
            // empty string, so bound text is never null.
            result = DataSourceTypeHelpers.GetDescription(from) ?? String.Empty;
            return true;
        }
    }
}
