/*
 * Picks an icon for a file path from its extension. Both ReactiveUI's TryConvert and WPF's Convert
 * build a BitmapImage from one of four resource images, and GetImageUri chooses which one.
 * Extensions it does not recognise get a generic document icon. Null or empty paths produce no
 * image.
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
    public sealed class FileExtensionToImageSourceTypeConverter : BindingTypeConverter<string, ImageSource>, IValueConverter
    {
        /// <summary>
        /// These are relative pack-style paths to images embedded in the Evmeto.RunbookStudio
        /// assembly, resolved when the BitmapImage loads.
        /// </summary>
        private const string GraphPowerShellImagePath = "/Evmeto.RunbookStudio;component/Images/GraphPowerShell_32x32.png";
        private const string PowerShellImagePath = "/Evmeto.RunbookStudio;component/Images/PowerShell_32x32.png";
        private const string PythonImagePath = "/Evmeto.RunbookStudio;component/Images/Python2_32x32.png";
        private const string DocumentImagePath = "/Evmeto.RunbookStudio;component/Images/Document_32x32.png";
        

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string is passed through unchanged. A null or empty string
            // comes back as null.
            if (value is not string from)
            {
                return value;
            }

            return TryConvert(from, parameter, out var result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        public override bool TryConvert(string from, object conversionHint, [NotNullWhen(true)] out ImageSource result)
        {
            // An empty path fails without building an image, so no icon is shown.
            if (string.IsNullOrEmpty(from))
            {
                result = null;
                return false;
            }

            var imageUri = GetImageUri(from);
            // A new BitmapImage is created on every call, even for the same extension.
            result = new BitmapImage(imageUri);

            return true;
        }

        /// <summary>
        /// Maps an extension, compared case-insensitively, to a resource URI.
        /// </summary>
        private static Uri GetImageUri(string path)
        {
            // Upper-casing lets ".Ps1" and ".ps1" match ".PS1". For example, "Deploy.graphrunbook"
            // gives ".GRAPHRUNBOOK" and the GraphPowerShell image. A path without an extension
            // gives an empty string and the document image.
            var extension = Path.GetExtension(path)?.ToUpperInvariant();
            
            return extension switch
            {
                ".RUNBOOK" or ".GRAPHRUNBOOK" => new Uri(GraphPowerShellImagePath, UriKind.Relative),
                ".PS1" => new Uri(PowerShellImagePath, UriKind.Relative),
                ".PY" => new Uri(PythonImagePath, UriKind.Relative),
                _ => new Uri(DocumentImagePath, UriKind.Relative)
            };
        }

    }
}
