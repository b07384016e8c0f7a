using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Windows.Controls;


namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartPropertyView.xaml
/// </summary>
public partial class SmartPropertyView : ReactiveUserControl<SmartPropertyViewModel>
{
    public SmartPropertyView()
    {
        InitializeComponent();

        // All bindings are one-way: this view only displays the label, help text, required flag
        // and choices.
        this.WhenActivated(d => {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Values, v => v.Value.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.Label.HelpText));
            d(this.OneWayBind(ViewModel, vm => vm.Label, x => x.Label.Label));
            d(this.OneWayBind(ViewModel, vm => vm.IsMandatory, v => v.Label.IsRequired));
        });
    }
}
