// Stand-in for the control library's XamDateTimeEditor (namespace Infragistics.Windows.Editors) on a WPF
// TextBox: Value holds a DateTime or a TimeSpan (the kind last given), typing parses the text into it
// (IsValueValid tells whether it parsed) and raises ValueChanged; leaving the editor with text that does not
// parse raises EditModeValidationError. InsertMode is kept (typing mode, not drawn).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors.Events;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// The class is built on a WPF TextBox in this stub, so TextBox members work on it here,
    /// whereas the library's XamDateTimeEditor is its own masked editor control and not a TextBox.
    /// </summary>
    public class XamDateTimeEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(XamDateTimeEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _updating;
        private bool _isTime;

        public object? Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>The value as a date and time; null when it is none or a time of day.</summary>
        public DateTime? DateValue => Value as DateTime?;

        public bool IsValueValid { get; private set; } = true;

        public bool InsertMode { get; set; }

        public event RoutedPropertyChangedEventHandler<object?>? ValueChanged;

        public event EventHandler<EditModeValidationErrorEventArgs>? EditModeValidationError;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updating)
                return;

            string text = Text.Trim();
            object? value = null;
            bool valid = text.Length == 0 || (_isTime ? TryParseTime(text, out value) : TryParseDate(text, out value) || TryParseTime(text, out value));
            IsValueValid = valid;
            if (!valid)
                return;

            _updating = true;
            try
            {
                Value = value;
            }
            finally
            {
                _updating = false;
            }
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!IsValueValid)
                EditModeValidationError?.Invoke(this, new EditModeValidationErrorEventArgs());
        }

        private static bool TryParseDate(string text, out object? value)
        {
            bool parsed = DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date);
            value = parsed ? date : null;
            return parsed;
        }

        private static bool TryParseTime(string text, out object? value)
        {
            bool parsed = TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out TimeSpan time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);
            value = parsed ? time : null;
            return parsed;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamDateTimeEditor)d;
            if (e.NewValue is TimeSpan)
                editor._isTime = true;
            else if (e.NewValue is DateTime)
                editor._isTime = false;

            if (!editor._updating)
            {
                editor._updating = true;
                try
                {
                    editor.IsValueValid = true;
                    editor.Text = e.NewValue switch
                    {
                        DateTime date => date.ToString("d", CultureInfo.CurrentCulture),
                        TimeSpan time => time.ToString(@"hh\:mm\:ss", CultureInfo.CurrentCulture),
                        null => string.Empty,
                        _ => Convert.ToString(e.NewValue, CultureInfo.CurrentCulture) ?? string.Empty
                    };
                }
                finally
                {
                    editor._updating = false;
                }
            }

            editor.ValueChanged?.Invoke(editor, new RoutedPropertyChangedEventArgs<object?>(e.OldValue, e.NewValue));
        }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    /// <summary>
    /// These arguments carry no data in this stub, whereas the library's arguments describe the
    /// error, for example with its message, and let the handler choose what happens to the invalid
    /// value.
    /// </summary>
    public class EditModeValidationErrorEventArgs : EventArgs
    {
    }
}
