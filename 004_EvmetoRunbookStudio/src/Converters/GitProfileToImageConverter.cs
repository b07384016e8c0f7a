/*
 * Shows the logo of a Git hosting provider from the provider's display name. TryGetImageUri
 * matches the name to an embedded image Uri. TryConvert wraps that Uri in a new BitmapImage, and
 * the WPF Convert calls TryConvert. Unknown names, or values that are not strings, give null and
 * no image.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class GitProfileToImageConverter : BindingTypeConverter<string, ImageSource>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input, including null, and names with no logo both give null and not the
            // input value.
            if (value is not string from ||
                !TryConvert(from, parameter, out var result))
            {
                return null;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override int GetAffinityForObjects()
        {
            // Preferred makes ReactiveUI choose this converter for string-to-ImageSource bindings.
            return Preferred;
        }

        public override bool TryConvert(string from, object conversionHint, out ImageSource result)
        {
            // The Uri is checked for null as well as the success flag before any image is built.
            if(TryGetImageUri(from, out var imagePath) &&
                imagePath != null)
            {
                // A new BitmapImage is made on each call. It loads from the relative resource path
                // when it is used.
                result = new BitmapImage(imagePath);
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "github" or extra spaces find no logo. A null
        /// name also falls to the default.
        /// </summary>
        private static bool TryGetImageUri(string value, out Uri result)
        {
            switch(value)
            {
                case "Azure DevOps":
                    // The Azure DevOps and GitHub logos come from the Light image folder. GitLab
                    // and Bitbucket use images from the root Images folder.
                    result = new Uri("/Evmeto.RunbookStudio;component/Images/Light/Devops_Light_32x32.png", UriKind.Relative);
                    return true;

                // The hosted and enterprise editions of a provider share one logo, and the same
                // holds for GitLab and Bitbucket below.
                case "GitHub":
                case "GitHub Enterprise":
                    result = new Uri("/Evmeto.RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative);
                    return true;

                case "GitLab":
                case "GitLab Self-Managed":
                    result = new Uri("/Evmeto.RunbookStudio;component/Images/GitLab_32x32.png", UriKind.Relative);
                    return true;

                case "Bitbucket":
                case "Bitbucket Server":
                    result = new Uri("/Evmeto.RunbookStudio;component/Images/Bitbucket_32x32.png", UriKind.Relative);
                    return true;

                default:
                    result = null;
                    return false;
            }
        }
    }
}
