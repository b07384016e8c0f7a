/*
 * Shows one job schedule as a tile with its name and next run time, and binds the Delete and Edit
 * buttons to the schedule's Delete and Update commands; DataContext follows ViewModel while
 * active.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Interaction logic for JobScheduleTileView.xaml
/// </summary>
public partial class JobScheduleTileView : UserControl, IViewFor<AutomationJobScheduleViewModel>
{
    public JobScheduleTileView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.ScheduleName, v => v.NameTextBlock.Text));
            // NextRun is formatted with the invariant culture's general pattern, month/day/year
            // then 24-hour time with seconds, so it reads the same on every machine; no next run
            // shows Never.
            d(this.OneWayBind(ViewModel, vm => vm.NextRun, v => v.NextRunTextBlock.Text, x => x?.ToString("G", System.Globalization.CultureInfo.InvariantCulture) ?? "Never"));

            d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));
            d(this.BindCommand(ViewModel, vm => vm.Update, v => v.EditButton));
        });
    }

    /// <summary>
    /// Casts, so a view model of another type throws.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (AutomationJobScheduleViewModel)value; }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel", typeof(AutomationJobScheduleViewModel), typeof(JobScheduleTileView));

    public AutomationJobScheduleViewModel ViewModel
    {
        get { return (AutomationJobScheduleViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }
}
