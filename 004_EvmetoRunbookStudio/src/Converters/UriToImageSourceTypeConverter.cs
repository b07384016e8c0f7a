using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Loads the image an address points at, e.g. a git host's logo.
    /// </summary>
    public sealed class UriToImageSourceTypeConverter : BindingTypeConverter<Uri, ImageSource>
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// A null address fails, so no image is shown.
        /// </summary>
        public override bool TryConvert(Uri from, object conversionHint, [NotNullWhen(true)] out ImageSource result)
        {
            if (from is null)
            {
                result = null;
                return false;
            }

            result = new BitmapImage(from);
            return true;
        }
    }
}
