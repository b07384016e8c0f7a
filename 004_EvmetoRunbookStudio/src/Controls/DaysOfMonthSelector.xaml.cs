/*
 * Keeps an int array of selected days in step with the toggle buttons whose Tag holds a day
 * number. Setting SelectedDays checks exactly the buttons whose day is in the array, and the check
 * handler rebuilds the array from whichever buttons are checked.
 */
namespace Evmeto.RunbookStudio.Controls
{
    using Evmeto.RunbookStudio.Extensions;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for DaysOfMonthSelector.xaml
    /// </summary>
    public partial class DaysOfMonthSelector : UserControl
    {
        public static readonly DependencyProperty SelectedDaysProperty =
            DependencyProperty.Register(nameof(SelectedDays), typeof(int[]), typeof(DaysOfMonthSelector), new PropertyMetadata(SelectedDaysChanged));

        public DaysOfMonthSelector()
        {
            this.InitializeComponent();

            // Only LayoutRoot gets this control as its context, so bindings placed on the control
            // itself still use the parent's DataContext.
            this.LayoutRoot.DataContext = this;
        }

        public int[] SelectedDays
        {
            get { return (int[])this.GetValue(SelectedDaysProperty); }
            set { this.SetValue(SelectedDaysProperty, value); }
        }

        private static void SelectedDaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DaysOfMonthSelector control)
            {
                return;
            }

            var selections = control.SelectedDays;
            var buttons = control.FindChildren<ToggleButton>(x => x.Tag != null);
            foreach (var button in buttons)
            {
                // Tag must hold a boxed int; a Tag of any other type makes this cast throw.
                var day = (int)button.Tag;
                // A null array unchecks every button.
                button.IsChecked = selections != null && selections.Contains(day);
            }
        }

        private void OnDayChecked(object sender, RoutedEventArgs e)
        {
            // With buttons tagged 1 and 15 checked, this gives [1, 15]. Setting it re-runs
            // SelectedDaysChanged, which reapplies the same check states.
            this.SelectedDays = this.FindChildren<ToggleButton>(x => x.IsChecked.GetValueOrDefault()).Select(x => (int)x.Tag).ToArray();
        }
    }
}
