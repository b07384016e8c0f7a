/*
 * Shows the account menu. While disconnected, it offers a tenant picker. While connected, it shows
 * the active tenant. The control's DataContext and ViewModel are kept in step in both directions:
 * a new DataContext becomes ViewModel, and after activation ViewModel is written back to
 * DataContext. IsConnected switches the two panels and locks the picker, and the selected tenant
 * is bound two-way to ActiveTenant.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AccountMenuView.xaml
    /// </summary>
    public partial class AccountMenuView : UserControl, IViewFor<AccountMenuViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AccountMenuViewModel), typeof(AccountMenuView));

        public AccountMenuView()
        {
            InitializeComponent();

            // The "as" cast makes ViewModel null when the DataContext is not an
            // AccountMenuViewModel, which detaches the bindings below.
            this.DataContextChanged += (s, e) => { this.ViewModel = e.NewValue as AccountMenuViewModel; };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // DisconnectedPanel and ConnectedPanel use opposite converters from the same flag,
                // so only one of them is visible at a time.
                d(this.OneWayBind(ViewModel, vm=>vm.IsConnected, v=>v.DisconnectedPanel.Visibility, x=>x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.ConnectedPanel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                // The "?." yields null text when there is no active tenant, instead of throwing.
                d(this.OneWayBind(ViewModel, vm => vm.ActiveTenant, v => v.TenantTextBlock.Text, x=>x?.Name));
                // A tenant can be picked only while disconnected.
                d(this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.TenantField.IsEnabled, x => !x));

                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantField.ItemsSource));
                // Picker selection and ActiveTenant follow each other. The (Tenant) cast back from
                // SelectedItem expects the picker to hold only the Tenant items supplied by
                // Tenants.
                d(this.Bind(ViewModel, vm => vm.ActiveTenant, v => v.TenantField.SelectedItem, x => x, x => (Tenant)x));

                d(this.BindCommand(ViewModel, vm=>vm.ManageTenants, v=>v.ManageTenantsButton));
            });
        }

        public AccountMenuViewModel ViewModel
        {
            get { return (AccountMenuViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (AccountMenuViewModel)value; }
        }
    }
}
