/*
 * Mirrors a string Text property into the toggle button's Content.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A toggle button that shows Text as its content.
    /// </summary>
    public class ImageToggleButton : ToggleButton
    {
        /// <summary>
        /// The default string.Empty raises no change callback, so Content stays unset until Text
        /// first changes, and each later change overwrites Content.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text),
                typeof(string),
                typeof(ImageToggleButton),
                new PropertyMetadata(string.Empty, (d, e) => ((ImageToggleButton)d).Content = e.NewValue));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
