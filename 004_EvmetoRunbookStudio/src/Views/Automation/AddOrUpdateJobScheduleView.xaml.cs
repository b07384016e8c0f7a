/*
 * Wires a job-schedule dialog to its view model while the view is active: lists fill the parameter
 * grid and two pickers, both picks are validated and bound two-way, OK runs SaveAndClose, and
 * DialogResult stays in sync.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for AddOrUpdateJobScheduleView.xaml
    /// </summary>
    public partial class AddOrUpdateJobScheduleView : AddOrUpdateJobScheduleViewBase
    {
        public AddOrUpdateJobScheduleView()
        {
            InitializeComponent();

            // Each binding is handed to d so it is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Schedules, v => v.ScheduleField.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Hosts, v => v.RunOnField.ItemsSource));

                d(this.BindValidation(ViewModel, v => v.ScheduleField, "SelectedSchedule"));
                d(this.BindValidation(ViewModel, v => v.RunOnField, "RunOn"));

                // The lists are bound first so these selections land in pickers that already hold
                // their items.
                d(this.Bind(ViewModel, vm => vm.SelectedSchedule, v => v.ScheduleField.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.RunOn, v => v.RunOnField.SelectedItem));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
