/*
 * Connects the job-parameters view to its view model while the view is active, and each binding
 * passed to d is disposed when it deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;
using System.Windows.Controls;


namespace Evmeto.RunbookStudio.Views.Automation;

public partial class TestJobJobParametersView
{
    public TestJobJobParametersView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource));

            d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            // Two-way binding, so a DialogResult set on the view model reaches the view, and one
            // set on the view flows back.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
