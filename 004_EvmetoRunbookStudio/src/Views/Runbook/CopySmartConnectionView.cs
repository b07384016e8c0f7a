/*
 * Hosts the Copy Smart Connection dialog and ties its controls to a CopySmartConnectionViewModel
 * while the window is active. Name and tenant get validation bindings, connection type and fields
 * are read-only, and OK runs SaveAndClose.
 */
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/*
 * Need a separate class to inherit from ReactiveWindow as it's a generic
 */
public abstract class CopySmartConnectionViewBase : ReactiveWindow<CopySmartConnectionViewModel>
{
    protected CopySmartConnectionViewBase()
    {
    }
}

/// <summary>
/// View for the Copy Smart Connection dialog
/// </summary>
public partial class CopySmartConnectionView : CopySmartConnectionViewBase
{

    public CopySmartConnectionView()
    {
        InitializeComponent();

        // Each binding is handed to d so it is disposed when the window deactivates, leaving no
        // subscriptions on the view model.
        this.WhenActivated(d =>
        {
            // Mirrors ViewModel into DataContext so XAML bindings resolve against the same view
            // model.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

            d(this.BindValidation(ViewModel, vm => vm.Name, v => v.NameBox));
            d(this.BindValidation(ViewModel, vm => vm.Tenant, v => v.TenantBox));
            d(this.OneWayBind(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFieldsListBox.ItemsSource));
            // Tenants are bound before the two-way Tenant selection below, so the selected tenant
            // can match an item already in the list.
            d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));

            d(this.Bind(ViewModel, vm => vm.Name, v => v.NameBox.Text));
            d(this.Bind(ViewModel, vm => vm.Tenant, v => v.TenantBox.SelectedItem));
            // Two-way, so the view model can close the dialog by setting DialogResult.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
        });
    }
}
