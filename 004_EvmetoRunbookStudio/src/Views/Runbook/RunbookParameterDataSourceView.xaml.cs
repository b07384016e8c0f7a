/*
 * Lets a parameter data source pick one of the runbook's parameters from a selector listing the
 * view model's Parameters and two-way bound to SelectedParameter. Validation errors for the data
 * source's parameter name are shown on that selector.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RunbookParameterDataSourceView
    {
        public RunbookParameterDataSourceView()
        {
            InitializeComponent();

            // Assigning DataContext from outside also sets ViewModel, and activation copies
            // ViewModel back to DataContext, so either route hooks up the bindings.
            DataContextChanged += (sender, e) =>
            {
                ViewModel = e.NewValue as RunbookParameterDataSourceViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // The cast requires the view model to implement IHasValidationResult.
                d(this.BindValidation((IHasValidationResult) ViewModel, v => v.ParameterName,
                    nameof(ViewModel.DataSource.ParameterName)));
                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.ParameterName.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.ParameterName.SelectedItem));
            });
        }
    }

    public abstract class RunbookParameterDataSourceViewBase : ReactiveUserControl<RunbookParameterDataSourceViewModel>
    {
    }
}
