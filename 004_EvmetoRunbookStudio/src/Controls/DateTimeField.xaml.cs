/*
 * Edits a nullable DateTime through two editors, one for the date part and one for the time of
 * day, kept in step with the two-way DateTimeValue dependency property. ValueChanged pushes
 * changes to the property into both editors. Edits in either editor are recombined with the other
 * part of the current value and written back through the DateTimeValue setter, whose equality
 * check stops the round trip from looping. IsReadOnly makes both editors read-only and removes
 * them from the tab order.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    public partial class DateTimeField : FieldControl
    {
        public static readonly DependencyProperty DateTimeValueProperty =
            DependencyProperty.Register(nameof(DateTimeValue),
                typeof(DateTime?),
                typeof(DateTimeField),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    ValueChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly),
                typeof(bool),
                typeof(DateTimeField),
                new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

        public DateTimeField()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// Both the getter and the setter pass the value through TrimMilliseconds. Code reading the
        /// property therefore gets that result even when a binding stored a value through SetValue
        /// directly, bypassing the setter.
        /// </summary>
        public DateTime? DateTimeValue
        {
            get
            {
                var value = (DateTime?)GetValue(DateTimeValueProperty);
                return value?.TrimMilliseconds();
            }
            set
            {
                var newValue = value?.TrimMilliseconds();

                // Avoid write loops
                if (newValue?.Ticks == DateTimeValue?.Ticks)
                {
                    return;
                }

                Trace.WriteLine($"DateTime Changed: {newValue:s}");
                SetValue(DateTimeValueProperty, newValue);
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DateTimeField control))
            {
                return;
            }

            var newValue = (bool)e.NewValue;
            control.PART_DateInput.IsTabStop = !newValue;
            control.PART_TimeInput.IsTabStop = !newValue;
            control.PART_DateInput.IsReadOnly = newValue;
            control.PART_TimeInput.IsReadOnly = newValue;
        }

        private void PART_DateInput_OnValueChanged(object sender, EventArgs e)
        {
            var inputDate = PART_DateInput.DateValue?.Date;

            if (inputDate != null)
            {
                // The new date keeps the current time of day, or midnight when there is no value.
                // For example, a current time of 14:30 with a new day picked yields that day at
                // 14:30, with Kind set to Unspecified.
                var inputTime = DateTimeValue?.TimeOfDay.TrimMilliseconds() ?? TimeSpan.Zero;
                var newValue = DateTime.SpecifyKind(inputDate.Value.Add(inputTime), DateTimeKind.Unspecified);
                Trace.WriteLine($"Date Input Changed: {newValue:s}");
                DateTimeValue = newValue;
            }

            PART_DateInput.InsertMode = false;
        }

        private void PART_TimeInput_OnEditModeValidationError(object sender, EditModeValidationErrorEventArgs e)
        {
            if (DateTimeValue != null)
            {
                // On an invalid time entry the editor is reset to the current value's time of day;
                // with no current value it is left as it is.
                PART_TimeInput.Value = DateTimeValue.Value.TimeOfDay;
            }
        }

        private void PART_TimeInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && PART_TimeInput.IsValueValid)
            {
                if (PART_TimeInput.Value is TimeSpan inputTime)
                {
                    // Each valid keystroke other than Enter commits the typed time at once. With
                    // no current value the date falls back to today's UTC date. Handled stays
                    // false so the editor still processes the key.
                    var inputDate = DateTimeValue?.Date ?? DateTime.UtcNow.Date;
                    var newValue = DateTime.SpecifyKind(inputDate.Add(inputTime), DateTimeKind.Unspecified);
                    Trace.WriteLine($"Time Input Changed: {newValue:s}");
                    DateTimeValue = newValue;
                }
            }

            e.Handled = false;
        }

        private void PART_TimeInput_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if (PART_TimeInput.IsValueValid)
            {
                if (PART_TimeInput.Value is TimeSpan inputTime)
                {
                    // This is the same combination as on key down. When the key handler has
                    // already written this value, the setter's tick check makes this write a
                    // no-op.
                    var inputDate = DateTimeValue?.Date ?? DateTime.UtcNow.Date;
                    var newValue = DateTime.SpecifyKind(inputDate.Add(inputTime), DateTimeKind.Unspecified);
                    Trace.WriteLine($"Time Input Changed: {newValue:s}");
                    DateTimeValue = newValue;
                }
            }

            PART_TimeInput.InsertMode = false;
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DateTimeField control))
            {
                return;
            }

            // A null value clears both editors; otherwise the date part and the time of day are
            // split across them.
            var date = e.NewValue as DateTime?;
            control.PART_DateInput.Value = date?.Date;
            control.PART_TimeInput.Value = date?.TimeOfDay;
        }
    }
}
