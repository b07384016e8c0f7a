/*
 * Code-behind for a license dialog window that shows a module's name, license type and expiry
 * date. Depending on the license type, it reveals either a subscriptions list or a tenants list.
 * The ViewModel property and the DataContext mirror each other. Bindings live between activation
 * and deactivation. The view model's DialogResult is bound to the window's, so the OK command can
 * close the dialog through the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class SmartModuleLicenseView : Window, IViewFor<SmartModuleLicenseViewModel>
    {
        public SmartModuleLicenseView()
        {
            InitializeComponent();

            // Ensures that if the view is non-reactively bound to a View Model, the
            // reactive binding gets fired too
            this.DataContextChanged += (_, e) => ViewModel = e.NewValue as SmartModuleLicenseViewModel;

            // Bindings are handed to d so they are released on deactivation and rebuilt on the
            // next activation.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.ModuleName, v => v.ModuleNameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.LicenceType, v => v.LicenseTypeText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ExpiryDate, v => v.ExpireDateText.Text));

                // These two panels are mutually exclusive: Subscription shows SubscriptionsPanel
                // and Tenant shows TenantsPanel. Any other license type collapses both.
                d(this.OneWayBind(ViewModel, vm => vm.LicenceType, v => v.SubscriptionsPanel.Visibility, x => x == Models.Licensing.SmartModuleLicenseType.Subscription ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.LicenceType, v => v.TenantsPanel.Visibility, x => x == Models.Licensing.SmartModuleLicenseType.Tenant ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.Subscriptions, v => v.SubscriptionsList.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantList.ItemsSource));

                d(this.BindCommand(ViewModel, vm => vm.Close, v => v.OkButton));
                // Two-way binding to Window.DialogResult. When the view model sets a value, WPF
                // closes a window opened with ShowDialog and returns that value to the caller.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SmartModuleLicenseViewModel)value;
        }

        public SmartModuleLicenseViewModel ViewModel
        {
            get => (SmartModuleLicenseViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(SmartModuleLicenseViewModel), typeof(SmartModuleLicenseView));
    }
}
