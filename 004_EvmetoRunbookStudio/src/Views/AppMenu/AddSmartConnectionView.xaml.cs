/*
 * Binds the add-connection dialog to its view model while the view is active: the selectable
 * lists, field list and save command flow one way to the controls, while selections, texts and the
 * dialog result stay two-way.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Views.AppMenu;

public partial class AddSmartConnectionView
{
    public AddSmartConnectionView()
    {
        InitializeComponent();

        // Focus is set on Loaded, because before that the name box may not accept focus.
        Loaded += (_, _) => NameBox.Focus();

        // Each binding is passed to d, so all of them are disposed when the view deactivates.
        this.WhenActivated(d =>
        {
            // The DataContext follows the view model, so plain XAML bindings resolve against it
            // too.
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            // Errors the view model reports for these properties are shown on the matching
            // controls.
            d(this.BindValidation(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox));
            d(this.BindValidation(ViewModel, vm => vm.Tenant, v => v.TenantBox));
            d(this.BindValidation(ViewModel, vm => vm.Name, v => v.NameBox));

            d(this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFieldsListBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.ConnectionTypes, v => v.ConnectionTypeBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
            d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantBox.ItemsSource));
            // Collapsed rather than Hidden, so the type box gives up its layout space when the
            // type cannot change.
            d(this.OneWayBind(ViewModel, vm => vm.CanChangeConnectionType, v => v.ConnectionTypeBox.Visibility,
                isVisible => isVisible ? Visibility.Visible : Visibility.Collapsed));

            d(this.Bind(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.SelectedItem));
            d(this.Bind(ViewModel, vm => vm.Tenant, v => v.TenantBox.SelectedItem));
            d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
            // Two-way, so the view model can set the dialog outcome and read what the view sets.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            d(this.Bind(ViewModel, vm => vm.Name, v => v.NameBox.Text));
        });
    }
}
