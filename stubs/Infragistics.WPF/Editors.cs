// Stand-in for the control library's editors in Infragistics.Controls.Editors: XamComboEditor (a WPF
// ComboBox), XamColorPicker (a ComboBox over its recent-colours palette that raises SelectedColorChanged),
// XamNumericInput (a TextBox holding a numeric Value), XamNumericRangeSlider (a WPF Slider whose first
// XamSliderNumericThumb carries the value) and the palette types ColorPalette and ColorPatch.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Infragistics.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// XamComboEditor here is WPF's ComboBox with nothing added, so the library's editor features,
    /// such as filtering as you type and multiple selection, are absent.
    /// </summary>
    public class XamComboEditor : ComboBox
    {
    }

    /// <summary>
    /// This stub has no SelectedColor property, unlike the library's picker. SelectedColorChanged
    /// fires only when a patch in the recent-colours list is selected.
    /// </summary>
    public class XamColorPicker : ComboBox
    {
        public XamColorPicker()
        {
            ItemsSource = RecentColorPalette.Colors;
        }

        public event EventHandler<SelectedColorChangedEventArgs>? SelectedColorChanged;

        /// <summary>Colours picked recently; 004 fills it (through reflection) from its own recent colours.</summary>
        private ColorPalette RecentColorPalette { get; } = new ColorPalette();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Color? oldColor = e.RemovedItems.Count > 0 ? (e.RemovedItems[0] as ColorPatch)?.Color : null;
            Color? newColor = (SelectedItem as ColorPatch)?.Color;
            if (oldColor != newColor)
                SelectedColorChanged?.Invoke(this, new SelectedColorChangedEventArgs(newColor));
        }
    }

    public class ColorPalette
    {
        public ObservableCollection<ColorPatch> Colors { get; } = new ObservableCollection<ColorPatch>();
    }

    public class ColorPatch
    {
        public ColorPatch(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public override string ToString() => Color.ToString(CultureInfo.InvariantCulture);
    }

    public class SelectedColorChangedEventArgs : EventArgs
    {
        public SelectedColorChangedEventArgs(Color? newColor)
        {
            NewColor = newColor;
        }

        public Color? NewColor { get; }
    }

    /// <summary>A TextBox whose text is its numeric Value; text that is no number leaves Value null.</summary>
    public class XamNumericInput : TextBox
    {
        /// <summary>
        /// Value here is a nullable double parsed from the text in the current culture. The
        /// library's mask, spin buttons and ValueType settings are absent.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(XamNumericInput),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _updating;

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updating)
                return;

            _updating = true;
            try
            {
                Value = double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) ? value : null;
            }
            finally
            {
                _updating = false;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (XamNumericInput)d;
            if (input._updating)
                return;

            input._updating = true;
            try
            {
                input.Text = ((double?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            }
            finally
            {
                input._updating = false;
            }
        }
    }

    /// <summary>A Slider whose value is carried by its first thumb.</summary>
    public class XamNumericRangeSlider : Slider
    {
        private readonly LogicalChildCollection<XamSliderNumericThumb> _thumbs;
        private bool _updating;

        public XamNumericRangeSlider()
        {
            _thumbs = new LogicalChildCollection<XamSliderNumericThumb>(AddThumb, RemoveThumb);
        }

        public ObservableCollection<XamSliderNumericThumb> Thumbs => _thumbs;

        protected override IEnumerator LogicalChildren => _thumbs.GetEnumerator();

        /// <summary>
        /// Only the first thumb is tied to Slider.Value here, and further thumbs keep values linked
        /// to nothing. In the library's range slider, every thumb is a value of its own within
        /// MinValue and MaxValue.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (_updating || _thumbs.Count == 0)
                return;

            _updating = true;
            try
            {
                _thumbs[0].Value = newValue;
            }
            finally
            {
                _updating = false;
            }
        }

        internal void OnThumbValueChanged(XamSliderNumericThumb thumb)
        {
            if (_updating || _thumbs.Count == 0 || !ReferenceEquals(_thumbs[0], thumb))
                return;

            _updating = true;
            try
            {
                Value = thumb.Value;
            }
            finally
            {
                _updating = false;
            }
        }

        private void AddThumb(object thumb)
        {
            ((XamSliderNumericThumb)thumb).Owner = this;
            AddLogicalChild(thumb);
            OnThumbValueChanged((XamSliderNumericThumb)thumb);
        }

        private void RemoveThumb(object thumb)
        {
            ((XamSliderNumericThumb)thumb).Owner = null;
            RemoveLogicalChild(thumb);
        }
    }

    public class XamSliderNumericThumb : Thumb
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(XamSliderNumericThumb),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        internal XamNumericRangeSlider? Owner { get; set; }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thumb = (XamSliderNumericThumb)d;
            thumb.Owner?.OnThumbValueChanged(thumb);
        }
    }
}
