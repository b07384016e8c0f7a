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

        // The label, help text, required flag and choices are shown one-way; the chosen value is
        // two-way, so a choice reaches the activity and refreshes it.
        this.WhenActivated(d => {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Values, v => v.Value.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.Value, v => v.Value.SelectedValue));
            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.Label.HelpText));
            d(this.OneWayBind(ViewModel, vm => vm.Label, x => x.Label.Label));
            d(this.OneWayBind(ViewModel, vm => vm.IsMandatory, v => v.Label.IsRequired));
        });
    }
}
