/*
 * Lets the user pick a connection and view its smart properties, with Add, Refresh and Reset
 * buttons running DiscoveryViewModel commands. The view model arrives through the ViewModel
 * dependency property or from DataContext, and the two are kept equal. Every binding lives only
 * while the control is active.
 */
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for DiscoveryView.xaml
/// </summary>
public partial class DiscoveryView : UserControl, IViewFor<DiscoveryViewModel>
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(DiscoveryViewModel), typeof(DiscoveryView));

    object IViewFor.ViewModel
    {
        get
        {
            return ViewModel;
        }
        set
        {
            ViewModel = (DiscoveryViewModel)value;
        }
    }

    public DiscoveryViewModel ViewModel
    {
        get
        {
            return (DiscoveryViewModel)GetValue(ViewModelProperty);
        }
        set
        {
            SetValue(ViewModelProperty, value);
        }
    }

    public DiscoveryView()
    {

        this.InitializeComponent();
        // Adopts a DataContext set by a parent as the view model; any other type yields null.
        this.DataContextChanged += (s, e) => this.ViewModel = e.NewValue as DiscoveryViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

            // BindCommand also makes each button's enabled state follow the command's CanExecute.
            d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
            d(this.BindCommand(ViewModel, vm => vm.Update, v => v.RefreshButton));
            d(this.BindCommand(ViewModel, vm => vm.Reset, v => v.ResetButton));

            d(this.OneWayBind(ViewModel, vm => vm.SmartProperties, v => v.SmartProperties.ItemsSource));
            // Items are bound before the two-way selection so the selected connection can be
            // matched in the list.
            d(this.OneWayBind(ViewModel, vm => vm.Connections, v => v.Connection.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.Connection, v => v.Connection.SelectedItem));
        });
    }
}
