/*
 * Maps a boolean to a Visibility for ReactiveUI bindings and for XAML. Convert returns null for
 * non-boolean input or a failed conversion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
	
	public partial class BoolToVisibilityConverter : BindingTypeConverter<bool, Visibility>, IValueConverter
	{
		public bool IsInverted { get; set; }

		/// <summary>
		/// Fixed affinity reported to ReactiveUI's converter selection.
		/// </summary>
		public override int GetAffinityForObjects() => 2;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool boolValue && TryConvert(boolValue, parameter, out Visibility visibility))
			{
				return visibility;
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
