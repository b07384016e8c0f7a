/*
 * One-way WPF converter that chooses a brush for a job output stream type. The brushes are set
 * through its properties, for example in XAML, and handed back as they are.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Converters
{
    public class JobStreamTypeToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Each brush stays null until it is assigned, so a stream type whose brush was never set
        /// yields no brush.
        /// </summary>
        public Brush Error { get; set; }
        public Brush Info { get; set; }
        public Brush Output { get; set; }
        public Brush Verbose { get; set; }
        public Brush Warning { get; set; }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not JobStreamType from)
            {
                // Values that are not JobStreamType, null included, give no brush.
                return null;
            }

            // Error, Warning and Verbose have their own brushes. Any other stream type falls back
            // to the Output brush.
            return from switch
            {
                JobStreamType.Error => Error,
                JobStreamType.Warning => Warning,
                JobStreamType.Verbose => Verbose,
                _ => Output
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
