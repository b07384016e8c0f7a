/*
 * Connects the export dialog window to its view model each time the window is activated: it shows
 * validation on the password, confirmation and tenant inputs, hooks the browse and OK buttons to
 * commands, and keeps the form fields and the dialog result in sync in both directions. Each
 * binding goes to the activation callback so it is released when the window deactivates.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class ExportSmartConnectionsView : ReactiveWindow<ExportSmartConnectionsViewModel>
    {
        public ExportSmartConnectionsView()
        {
            InitializeComponent();

            // ViewModel is used with the null-forgiving operator throughout, so it must be
            // assigned before the window activates.
            this.WhenActivated(d =>
            {
                // Copies ViewModel into DataContext so any bindings declared in the XAML see the
                // same view model.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(
                   ViewModel!, vm => vm.Password, v => v.PasswordBox));

                d(this.BindValidation(
                    ViewModel!, vm => vm.ConfirmPassword, v => v.ConfirmPasswordBox));

                d(this.BindValidation(
                  ViewModel!, vm => vm.Tenant, v => v.TenantBox));

                d(this.BindCommand(
                    ViewModel!,
                    vm => vm.BrowseFilePath,
                View => View.BrowseButton));

                d(this.BindCommand(
                    ViewModel!,
                    vm => vm.SaveAndClose,
                View => View.OkButton));


                d(this.Bind(
                    ViewModel!,
                    vm => vm.ExportAllConnections,
                    View => View.ExportAllBox.IsChecked));

                d(this.OneWayBind(
                    ViewModel!,
                    vm => vm.Tenants,
                    View => View.TenantBox.ItemsSource));

                // The tenant picker is disabled while exporting everything: ExportAllConnections
                // true gives IsEnabled false.
                d(this.OneWayBind(
                    ViewModel!,
                    vm => vm.ExportAllConnections,
                    View => View.TenantBox.IsEnabled, x => !x));

                d(this.Bind(
                    ViewModel!,
                    vm => vm.Tenant,
                    View => View.TenantBox.SelectedItem));

                d(this.Bind(
                    ViewModel!,
                    vm => vm.Password,
                    View => View.PasswordBox.Password));

                d(this.Bind(
                    ViewModel!,
                    vm => vm.ConfirmPassword,
                    View => View.ConfirmPasswordBox.Password));

                d(this.Bind(ViewModel!,
                    vm => vm.FilePath,
                    x => x.FilePathBox.Text));

                // In WPF, assigning DialogResult on a modal window closes it, so this binding lets
                // the view model end the dialog.
                d(this.Bind(ViewModel!,
                    vm => vm.DialogResult,
                    v => v.DialogResult));
            });
        }
    }
}
