/*
 * Dialog window for entering or editing a schedule asset, driven by an
 * AddAutomationScheduleViewModel. The constructor fills the frequency list once. Each activation
 * then wires validation messages, visibility and enabled rules, two-way field bindings, the OK
 * command and the dialog result, all tied to the activation's lifetime.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using Infragistics.Controls.Editors;
    using Evmeto.RunbookStudio.Controls;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.Models.Automation;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using ReactiveUI;

    public partial class AddScheduleAssetView : ReactiveWindow<AddAutomationScheduleViewModel>
    {
        public AddScheduleAssetView()
        {
            // Must run first, because the named fields such as FrequencyField are created by the
            // XAML load.
            this.InitializeComponent();
            // OneTime is left out: the Recurring switch stands for it.
            this.FrequencyField.ItemsSource = Enum.GetValues<ScheduleFrequency>().Where(x => x != ScheduleFrequency.OneTime);
            
            // Every binding handed to d is disposed on deactivation, so a later activation starts
            // with fresh bindings rather than stacked duplicates.
            this.WhenActivated(
                d =>
                    {
                        // Gives any plain XAML bindings the view model as their source.
                        d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                        // The string keys must match the property names the view model validates,
                        // or no message appears.
                        d(this.BindValidation(ViewModel, v => v.NameField, "ScheduleName"));
                        d(this.BindValidation(ViewModel, v => v.DescriptionField, "Description"));
                        d(this.BindValidation(ViewModel, v => v.StartTimeField, "StartTime"));
                        d(this.BindValidation(ViewModel, v => v.ExpiryTimeField, "ExpiryTime"));
                        d(this.BindValidation(ViewModel, v => v.DescriptionField, "Description"));
                        d(this.BindValidation(ViewModel, v => v.IntervalStatus, "Interval"));
                        
                        // The name can be edited only while the schedule is new.
                        d(this.OneWayBind(ViewModel, vm => vm.IsNewSchedule, v => v.NameField.IsEnabled));
                        d(this.OneWayBind(ViewModel, vm => vm.IsRecurring, v => v.RecurrenceOptions.Visibility));
                        // The converter reads IsRecurring when Frequency changes: recurring with
                        // Week gives Visible, while Month or non-recurring gives Collapsed.
                        d(this.OneWayBind(ViewModel, vm => vm.Frequency, v => v.WeeklyScheduleOptions.Visibility, x => ViewModel?.IsRecurring == true && x == ScheduleFrequency.Week ? Visibility.Visible : Visibility.Collapsed));
                        d(this.OneWayBind(ViewModel, vm => vm.Frequency, v => v.MonthlyScheduleOptions.Visibility, x => ViewModel?.IsRecurring == true && x == ScheduleFrequency.Month ? Visibility.Visible : Visibility.Collapsed));
                        // Interval and frequency only apply to recurring schedules.
                        d(this.OneWayBind(ViewModel, vm => vm.IsRecurring, v => v.IntervalField.IsEnabled));
                        d(this.OneWayBind(ViewModel, vm => vm.IsRecurring, v => v.FrequencyField.IsEnabled));

                        // These two-way bindings push edits into the view model and show its
                        // changes in the fields.
                        d(this.Bind(ViewModel, vm => vm.ScheduleName, v => v.NameField.Text));
                        d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionField.Text));
                        d(this.Bind(ViewModel, vm => vm.IsRecurring, v => v.IsRecurringField.IsChecked));
                        d(this.Bind(ViewModel, vm => vm.IsExpirationSet, v => v.ExpiresButton.IsChecked));
                        d(this.Bind(ViewModel, vm => vm.StartTime, v => v.StartTimeField.DateTimeValue));
                        d(this.Bind(ViewModel, vm => vm.Frequency, v => v.FrequencyField.SelectedItem));
                        d(this.Bind(ViewModel, vm => vm.Interval, v => v.IntervalField.Value));
                        d(this.Bind(ViewModel, vm => vm.ExpiryTime, v => v.ExpiryTimeField.DateTimeValue));
                        d(this.OneWayBind(ViewModel, vm => vm.IsExpirationSet, v => v.ExpiryTimeField.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                        // Hands the nested weekly and monthly view models to their option
                        // controls.
                        d(this.OneWayBind(ViewModel, vm => vm.WeeklySchedule, v => v.WeeklyScheduleOptions.ViewModel));
                        d(this.OneWayBind(ViewModel, vm => vm.MonthlySchedule, v => v.MonthlyScheduleOptions.ViewModel));
                        d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
                        // Two-way, so when the view model sets DialogResult, WPF closes a window
                        // shown with ShowDialog.
                        d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                    });

        }
    }
}
