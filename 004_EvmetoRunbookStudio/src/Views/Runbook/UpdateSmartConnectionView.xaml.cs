/*
 * Code-behind for a dialog that shows a smart connection's name, tenant, type and fields as
 * read-only values and lets the user edit only its description, saving through the view model's
 * SaveAndClose command.
 */
using System.Windows;
using System.Windows.Interop;
using Infragistics.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class UpdateSmartConnectionView
    : UpdateSmartConnectionViewBase
{
    public UpdateSmartConnectionView()
    {
        InitializeComponent();
        // Focus goes to the description box once the view has loaded, because it is the only text
        // box whose value is bound back to the view model.
        Loaded += (sender, e) => DescriptionBox.Focus();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.TenantName, v => v.TenantBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFieldsListBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
        });
    }
}
