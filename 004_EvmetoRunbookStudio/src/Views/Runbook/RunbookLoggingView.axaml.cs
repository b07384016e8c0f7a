/*
 * Keeps the runbook logging settings page in step with its view model: the trace level selector,
 * the progress and verbose check boxes, and two explanatory panels whose visibility depends on the
 * chosen trace level.
 */
using System.Windows;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public abstract class RunbookLoggingViewBase : ReactiveUserControl<RunbookLoggingViewModel>;

public partial class RunbookLoggingView
{
    public RunbookLoggingView()
    {
        InitializeComponent();
        // A DataContext that is not a RunbookLoggingViewModel leaves ViewModel null.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as RunbookLoggingViewModel;
        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
        
            // A level that is neither Basic nor Detailed hides both panels.
            d(this.OneWayBind(
                ViewModel,
                vm => vm.LogActivityTrace,
                v => v.BasicTracingInfo.Visibility,
                x => x  == LogActivityTrace.Basic ? Visibility.Visible : Visibility.Collapsed));
        
            d(this.OneWayBind(
                ViewModel,
                vm => vm.LogActivityTrace,
                v => v.DetailedTracingInfo.Visibility,
                x => x  == LogActivityTrace.Detailed ? Visibility.Visible : Visibility.Collapsed));
            
            // Two-way, so choosing an item in the box changes LogActivityTrace and with it which
            // panel shows.
            d(this.Bind(
                ViewModel,
                vm => vm.LogActivityTrace,
                v => v.LogActivityTraceBox.SelectedItem));
        
            d(this.Bind(
                ViewModel,
                vm => vm.LogProgress,
                v => v.LogProgress.IsChecked));
        
            d(this.Bind(
                ViewModel,
                vm => vm.LogVerbose,
                v => v.LogVerbose.IsChecked));
        });
    }
}
