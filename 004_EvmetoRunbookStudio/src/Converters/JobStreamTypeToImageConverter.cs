/*
 * One-way WPF converter that chooses an icon for a job output stream type. The images are set
 * through its properties and returned as they are.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Converters
{
    public class JobStreamTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// Each image stays null until assigned. An unassigned image means no icon for that stream
        /// type.
        /// </summary>
        public ImageSource ErrorImage { get; set; }
        public ImageSource InfoImage { get; set; }
        public ImageSource OutputImage { get; set; }
        public ImageSource VerboseImage { get; set; }
        public ImageSource WarningImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is not JobStreamType from)
            {
                // Values that are not JobStreamType, null included, give no image.
                return null;
            }

            // Error, Warning and Verbose have their own images. Every other stream type uses
            // OutputImage.
            return from switch
            {
                JobStreamType.Error => ErrorImage,
                JobStreamType.Warning => WarningImage,
                JobStreamType.Verbose => VerboseImage,
                _ => OutputImage
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
