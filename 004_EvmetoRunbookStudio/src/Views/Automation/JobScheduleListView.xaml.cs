/*
 * Lists job schedules and lets the user act on the selected one: the view model follows
 * DataContext, and while active the list shows JobSchedules, shares SelectedItem both ways and
 * wires the new-schedule button. Enter or double-click runs the selected schedule's Update
 * command, and Delete runs its Delete command.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Interaction logic for JobScheduleListView.xaml
/// </summary>
public partial class JobScheduleListView : ReactiveUserControl<JobScheduleListViewModel>
{
    public JobScheduleListView()
    {
        InitializeComponent();

        // A DataContext of any other type sets ViewModel to null.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as JobScheduleListViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.JobSchedules, v => v.JobScheduleList.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.JobScheduleList.SelectedItem));
            d(this.BindCommand(ViewModel, vm => vm.NewSchedule, v => v.NewScheduleButton));
        });
    }

    private void JobScheduleList_OnKeyDown(object sender, KeyEventArgs e)
    {
        var selectedItem = ViewModel?.SelectedItem;

        if (selectedItem == null)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Enter:
                // Observable.Return emits once, so the command runs a single time, and
                // InvokeCommand skips it while it cannot execute.
                Observable.Return(Unit.Default).InvokeCommand(selectedItem, x => x.Update);
                break;

            case Key.Delete:
                Observable.Return(Unit.Default).InvokeCommand(selectedItem, x => x.Delete);
                break;
        }
    }

    private void JobScheduleList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var selectedItem = ViewModel?.SelectedItem;

        if (selectedItem == null)
        {
            return;
        }

        // Same action as Enter in the key handler.
        Observable.Return(Unit.Default).InvokeCommand(selectedItem, x => x.Update);
    }
}
