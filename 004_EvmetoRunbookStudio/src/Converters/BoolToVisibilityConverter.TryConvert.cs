using System.Windows;

namespace Evmeto.RunbookStudio.Converters
{
	public partial class BoolToVisibilityConverter
	{
		/// <summary>
		/// True shows and false collapses; IsInverted swaps the two.
		/// </summary>
		public override bool TryConvert(bool from, object? conversionHint, out Visibility result)
		{
			result = from != IsInverted ? Visibility.Visible : Visibility.Collapsed;
			return true;
		}
	}
}
