/*
 * Shows and edits a monthly schedule through its view model while the view is active. The schedule
 * type decides which radio button is checked and which option panel is visible. The first
 * validation error is shown as text, and the month days, last-day flag, day and occurrence are
 * bound both ways. Radio button Checked events write the schedule type back, and the occurrence is
 * converted between integers and combo box labels.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public class MonthlyScheduleViewBase : ReactiveUserControl<MonthlyScheduleViewModel>
    {
    }

    /// <summary>
    /// Interaction logic for MonthlyScheduleView.xaml
    /// </summary>
    public partial class MonthlyScheduleView : MonthlyScheduleViewBase
    {
        public MonthlyScheduleView()
        {
            InitializeComponent();

            // Each binding is passed to d so it is disposed on deactivation, which keeps
            // reactivation from stacking duplicate subscriptions.
            this.WhenActivated(d =>
            {
                // Copying ViewModel into DataContext lets plain XAML bindings in the markup reach
                // the same view model.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // IsChecked is only pushed from the view model; the way back goes through
                // MonthlyScheduleType_Checked.
                d(this.OneWayBind(ViewModel, vm => vm.ScheduleType, v => v.MonthDaysOption.IsChecked, x => x == ScheduleType.MonthDays));
                d(this.OneWayBind(ViewModel, vm => vm.ScheduleType, v => v.WeekDaysOption.IsChecked, x => x == ScheduleType.WeekDays));

                d(this.OneWayBind(ViewModel, vm => vm.ScheduleType, v => v.MonthDaysOptions.Visibility, x => x == ScheduleType.MonthDays ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.ScheduleType, v => v.WeekDaysOptions.Visibility, x => x == ScheduleType.WeekDays ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult, v => v.ErrorMessageText.Text, validationResult => validationResult.FirstErrorMessagesOrDefault()));

                d(this.Bind(ViewModel, vm => vm.MonthDays, v => v.MonthDays.SelectedDays));
                d(this.Bind(ViewModel, vm => vm.LastDayOfMonth, v => v.RunOnLastDay.IsChecked));
                d(this.Bind(ViewModel, vm => vm.Day, v => v.Day.SelectedItem));

                d(this.Bind(ViewModel,
                            vm => vm.Occurrence,
                            v => v.Occurrence.SelectedItem,
                            OccurrenceIntToString, 
                            OccurrenceStringToInt));
            });
        }

        /// <summary>
        /// Returns early when the sender is not a RadioButton or no view model is set yet. Any
        /// button name other than "MonthDaysOption" selects WeekDays.
        /// </summary>
        private void MonthlyScheduleType_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton button)
            {
                return;
            }

            if (ViewModel is not { } viewModel)
            {
                return;
            }

            viewModel.ScheduleType = button.Name.Equals("MonthDaysOption", StringComparison.Ordinal) ? ScheduleType.MonthDays : ScheduleType.WeekDays;
        }

        /// <summary>
        /// Maps occurrence numbers to combo box labels, for example 3 gives "Third" and -1 gives
        /// "Last". Null or any other number, such as 5, gives an empty string.
        /// </summary>
        private static string OccurrenceIntToString(int? value) =>
            value switch
            {
                1 => "First",
                2 => "Second",
                3 => "Third",
                4 => "Fourth",
                -1 => "Last",
                _ => string.Empty
            };

        /// <summary>
        /// Reverses OccurrenceIntToString, so "Last" gives -1 and maps back to "Last". A null
        /// selection or an unknown label gives null.
        /// </summary>
        private static int? OccurrenceStringToInt(object value) =>
            value?.ToString() switch
            {
                "First" => 1,
                "Second" => 2,
                "Third" => 3,
                "Fourth" => 4,
                "Last" => -1,
                _ => null
            };
    }
}
