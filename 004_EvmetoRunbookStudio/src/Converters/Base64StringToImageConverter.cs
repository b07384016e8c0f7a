/*
 * Decodes a base64 string into a WPF ImageSource, both for ReactiveUI bindings and as a XAML
 * IValueConverter whose Convert reuses the typed conversion.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
	[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "IValueConverter interface required for data binding markup."), SuppressMessage("Critical Code Smell", "S3928:Parameter names used into ArgumentException constructors should match an existing one ", Justification = "IValueConverter interface required for data binding markup.")]
	public class Base64StringToImageConverter : BindingTypeConverter<string, ImageSource>, IValueConverter
	{
		public override int GetAffinityForObjects()
		{
			// Fixed affinity reported to ReactiveUI when it chooses among binding converters.
			return 2;
		}

		public override bool TryConvert(string? from, object? conversionHint, out ImageSource? result)
		{
			// A null or empty string fails the conversion and yields no image.
			if (string.IsNullOrEmpty(from))
			{
				result = null;
				return false;
			}

			// Invalid base64 throws FormatException. OnLoad decodes the bitmap at creation, so the
			// stream can be disposed when the method returns.
			using var memory = new MemoryStream(System.Convert.FromBase64String(from!));
			result = BitmapFrame.Create(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			return true;
		}

		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A failed typed conversion makes the binding receive null.
			if (!TryConvertTyped(value, parameter, out object? result))
			{
				return null;
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
