/*
 * Shows one parameter set's display name and syntax as read-only text and keeps DataContext and
 * ViewModel in step. The cast on DataContext change accepts null but throws for any object that is
 * not a ParameterSetViewModel.
 */
using System.CodeDom.Compiler;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ParameterSetView : IViewFor<ViewModels.Runbook.ParameterSetViewModel>
{
    public ParameterSetView()
    {
        InitializeComponent();
        DataContextChanged += (sender, e) => ViewModel = (ViewModels.Runbook.ParameterSetViewModel)e.NewValue;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.ParameterSetName.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Syntax, v => v.Syntax.Text));
        });
    }
}
