/*
 * Dialog window for starting a runbook job, letting the user fill in parameters and choose where
 * the job runs. It lists the view model's parameters and run-on options, and shows either the
 * parameters panel or a placeholder panel depending on the parameter count. The OK button runs
 * SaveAndClose. The chosen run-on option and the window's DialogResult are bound two-way, so the
 * view model can read the choice and close the dialog.
 */
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class StartRunbookJobView : ReactiveWindow<StartRunbookJobViewModel>
    {
        public StartRunbookJobView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunOnOptions, v => v.RunOn.ItemsSource)
                    .DisposeWith(cleanUp);

                // The two count bindings are mirror images. With a count of 0, the parameters
                // panel collapses and NoParametersPanel shows; with a count of 3, the opposite
                // happens.
                this.OneWayBind(ViewModel, vm => vm.ParameterCount, v => v.ParametersPanel.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ParameterCount, v => v.NoParametersPanel.Visibility, x => x == 0 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.RunOn, v => v.RunOn.SelectedItem)
                    .DisposeWith(cleanUp);

                // In WPF, setting Window.DialogResult closes a window opened with ShowDialog, so
                // the view model setting this value ends the dialog.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
