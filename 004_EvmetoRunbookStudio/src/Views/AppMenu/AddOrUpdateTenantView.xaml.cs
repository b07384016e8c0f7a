/*
 * Dialog for registering a new tenant or editing an existing one. Whether Tenant is null selects
 * the mode: null means a new registration and a non-null value means an edit. Four text fields are
 * bound two-way to the view model and show its validation errors. Save-and-close and a
 * copy-redirect-URI button are routed to view model commands, and the window closes through the
 * two-way DialogResult binding.
 */
using System;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Microsoft.Win32;
using ReactiveUI;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class AddOrUpdateTenantView : ReactiveWindow<AddOrUpdateTenantViewModel>
    {
        public AddOrUpdateTenantView()
        {
            InitializeComponent();

            // Adopts a DataContext of the right type as ViewModel. Any other type sets it to null.
            this.DataContextChanged += (s, e) => { this.ViewModel = e.NewValue as AddOrUpdateTenantViewModel; };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // The title is recomputed only when Tenant changes. It reads Name at that moment,
                // so later edits to Name do not update it. Example: a tenant named "Prod" gives
                // "Update Tenant - Prod".
                d(this.OneWayBind(ViewModel, vm => vm.Tenant, v => v.Title, x => (x != null) ? $"Update Tenant - {ViewModel?.Name}" : "Register New Tenant"));
                // The name can be edited only when registering a new tenant.
                d(this.OneWayBind(ViewModel, vm => vm.Tenant, v => v.NameField.IsEnabled, x => x==null));

                d(this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text));
                d(this.Bind(ViewModel, vm => vm.TenantId, v => v.TenantIdField.Text));
                d(this.Bind(ViewModel, vm => vm.ApplicationId, v => v.ApplicationIdField.Text));
                d(this.Bind(ViewModel, vm => vm.RedirectUri, v => v.RedirectUriField.Text));
                
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                // Each BindValidation call shows the errors for the named view model property on
                // the matching field.
                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.Name)));
                d(this.BindValidation(ViewModel, v => v.TenantIdField, nameof(ViewModel.TenantId)));
                d(this.BindValidation(ViewModel, v => v.ApplicationIdField, nameof(ViewModel.ApplicationId)));
                d(this.BindValidation(ViewModel, v => v.RedirectUriField, nameof(ViewModel.RedirectUri)));

                d(this.BindCommand(ViewModel, vm => vm.CopyRedirectUriCommand, v=>v.CopyRedirectUrlButton));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v=>v.OkButton));
            });
        }
    }
}
