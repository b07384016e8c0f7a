/*
 * Shows a field caption with an optional help icon and required marker. Each property's change
 * callback shows or hides a named part: an empty Label hides the whole layout, an empty HelpText
 * hides the help icon, and IsRequired toggles the marker. WPF calls these callbacks only when a
 * value changes, so until a property is set away from its default, the parts keep the visibility
 * the XAML gives them.
 */
namespace Evmeto.RunbookStudio.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FieldLabel.xaml
    /// </summary>
    public partial class FieldLabel : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(FieldLabel), new PropertyMetadata(string.Empty, LabelChanged));
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(nameof(HelpText), typeof(string), typeof(FieldLabel), new PropertyMetadata(string.Empty, HelpTextChanged));
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(FieldLabel), new PropertyMetadata(false, IsRequiredChanged));

        /// <summary>
        /// Target has no default and no change callback here, so it stays null until set and
        /// setting it only stores the element.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(UIElement), typeof(FieldLabel));

        public FieldLabel()
        {
            this.InitializeComponent();

            // Binding through LayoutRoot leaves the control's own DataContext inherited from its
            // parent.
            this.LayoutRoot.DataContext = this;
        }

        public string HelpText
        {
            get { return (string)this.GetValue(HelpTextProperty); }
            set { this.SetValue(HelpTextProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)this.GetValue(IsRequiredProperty); }
            set { this.SetValue(IsRequiredProperty, value); }
        }

        public UIElement Target
        {
            get { return (UIElement)this.GetValue(TargetProperty); }
            set { this.SetValue(TargetProperty, value); }
        }

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        private static void LabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The hard cast holds because these callbacks are registered only for FieldLabel.
            var fieldLabel = (FieldLabel)d;
            var value = (string)e.NewValue;

            // Collapsing LayoutRoot also hides the help icon and required marker, whatever their
            // own settings are.
            fieldLabel.LayoutRoot.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void HelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fieldLabel = (FieldLabel)d;
            var value = (string)e.NewValue;

            // The text appears only as the tooltip; when it is null or empty the icon is
            // collapsed.
            fieldLabel.PART_HelpText.ToolTip = value;
            fieldLabel.PART_HelpText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void IsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fieldLabel = (FieldLabel)d;
            var value = (bool)e.NewValue;

            // When false, the marker is collapsed and takes no layout space.
            fieldLabel.PART_RequiredIndicator.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
