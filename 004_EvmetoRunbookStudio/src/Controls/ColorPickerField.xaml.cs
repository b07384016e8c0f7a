/*
 * Wraps an Infragistics XamColorPicker as a form field whose SelectedColor dependency property
 * binds two-way by default and defaults to black. When the picker loads, its non-public
 * recent-colors palette is emptied and refilled from App.RecentColors(). Every non-null color the
 * user picks is written to SelectedColor and then passed to App.AddRecentColor.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Editors;
using Infragistics.Windows.Ribbon;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    public partial class ColorPickerField : FieldControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor),
                typeof(System.Windows.Media.Color),
                typeof(ColorPickerField),
                new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ColorPickerField()
        {
            InitializeComponent();
            // Setting the DataContext on LayoutRoot rather than on the control lets the XAML
            // inside bind to this control's own properties. Bindings placed on the control itself
            // keep the DataContext it inherits from its parent.
            LayoutRoot.DataContext = this;
        }

        public System.Windows.Media.Color SelectedColor
        {
            get { return (System.Windows.Media.Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnIsRequiredChanged(bool oldValue, bool newValue)
        {
            PART_Label.FontWeight = newValue ? FontWeights.Medium : FontWeights.Normal;
        }

        private void PART_ColorPicker_OnLoaded(object sender, RoutedEventArgs e)
        {
            // While not ideal, this avoids having to rewrite the color picker
            var recentColorsPalette = typeof(XamColorPicker).GetProperty("RecentColorPalette",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.GetValue(PART_ColorPicker) as ColorPalette;

            // GetProperty returns null when no such non-public instance property exists, and the
            // null-conditional then leaves the palette null. This branch is then skipped and the
            // picker keeps its default recent colors.
            if (recentColorsPalette != null)
            {
                // Remove default items in recent colors
                recentColorsPalette.Colors.Clear();

                // Initialize colors from the recent colors
                recentColorsPalette.Colors.AddRange(App.RecentColors().Items.Select(x => new ColorPatch(x)));
            }
        }

        private void PART_ColorPicker_OnSelectedColorChanged(object sender, SelectedColorChangedEventArgs e)
        {
            // A null NewColor is ignored, so SelectedColor keeps its last value. SelectedColor is
            // set before AddRecentColor reads it back.
            if (e.NewColor != null)
            {
                SelectedColor = e.NewColor.Value;
                App.AddRecentColor(SelectedColor);
            }
        }
    }
}
