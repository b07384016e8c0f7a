using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
	/// <summary>
	/// Inverts or inverts and converts a boolean value.
	/// </summary>
	public class BooleanValueInverter
		: IValueConverter
	{
		#region IValueConverter implementation

		/// <summary>
		/// Converts the value according the parameter. If the parameter is not a converter, a boolean value is inverted.
		/// If the parameter is a converter, a boolean value is inverted and passed to the converter, which returns the final value;
		/// any other value is passed to the converter and its boolean result is inverted.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "targetType">Type of the target.</param>
		/// <param name = "parameter">The parameter.</param>
		/// <param name = "culture">The culture.</param>
		public object Convert(object value
		                      , Type targetType
		                      , object parameter
		                      , CultureInfo culture)
		{
			// Non-boolean input yields UnsetValue, so the binding falls back to its FallbackValue
			// or default rather than showing a wrong value.
			bool inverted;

			// If the parameter is not a converter, just invert the value
			if (!(parameter is IValueConverter))
			{
				if (value is bool)
				{
					inverted = !(bool) value;
					return inverted;
				}

				return DependencyProperty.UnsetValue;
			}

			// Otherwise, revert the value and pass off to the conversion
			var converter = (IValueConverter) parameter;
			// For boolean input, inversion happens first and the chained converter produces the
			// final value; for example, true becomes false, which then becomes Collapsed.
			if (value is bool)
			{
				inverted = !(bool) value;
				return converter.Convert(inverted
				                         , targetType
				                         , null
				                         , culture);
			}

			// For non-boolean input, the chained converter runs first and only a boolean result is
			// inverted. The converter parameter is passed as null.
			object intermediate = converter.Convert(value
			                                        , targetType
			                                        , null
			                                        , culture);
			if (intermediate is bool)
			{
				inverted = !(bool) intermediate;
				return inverted;
			}

			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "targetType">Type of the target.</param>
		/// <param name = "parameter">The parameter.</param>
		/// <param name = "culture">The culture.</param>
		public object ConvertBack(object value
		                          , Type targetType
		                          , object parameter
		                          , CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
