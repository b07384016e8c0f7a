/*
 * Code-behind for a dialog that creates or edits an automation connection. Once the window is
 * activated, it ties each control to the view model with ReactiveUI bindings. A ConnectionId of
 * zero marks a new connection: it sets the window title and keeps the name and type controls
 * editable only in that case. Every binding is added to the activation's disposables, so it is
 * torn down when the window deactivates.
 */
using System.Reactive.Linq;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class AddOrUpdateConnectionAssetView : ReactiveWindow<AddOrUpdateAutomationConnectionViewModel>
    {
        public AddOrUpdateConnectionAssetView()
        {
            InitializeComponent();

            // Puts the cursor in the name box as soon as the window appears.
            Loaded += (_, _) => ConnectionName.Focus();
            this.WhenActivated(disposables =>
            {
                // Mirrors the view model into DataContext so that any plain XAML Binding
                // expressions resolve against it.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                // For example, ConnectionId 0 gives "New Connection" and any other id gives "Edit
                // Connection".
                this.OneWayBind(ViewModel, vm => vm.ConnectionId, v => v.Title, x => x == 0 ? "New Connection" : "Edit Connection")
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.Ok)
                    .DisposeWith(disposables);
                // Shows the view model's validation errors for the named property on the matching
                // control.
                this.BindValidation(ViewModel, v => v.ConnectionName, nameof(ViewModel.ConnectionName))
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.ConnectionType, nameof(ViewModel.ConnectionType))
                    .DisposeWith(disposables);
                this.BindValidation(ViewModel, v => v.Description, nameof(ViewModel.Description))
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ConnectionTypes, v => v.ConnectionType.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFields.ItemsSource)
                    .DisposeWith(disposables);

                // Name and type are locked once the connection exists, so they can only be chosen
                // while ConnectionId is 0.
                this.OneWayBind(ViewModel, vm => vm.ConnectionId, v => v.ConnectionType.IsEnabled, x => x == 0)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ConnectionId, v => v.ConnectionName.IsEnabled, x => x == 0)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.ConnectionName, v => v.ConnectionName.Text)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.ConnectionType, x => x.ConnectionType.SelectedItem)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.ConnectionType, x => x.ConnectionType.SelectedItem)
                    .DisposeWith(disposables);

                // The two-way binding lets the view model close the dialog, because assigning
                // DialogResult on a window shown with ShowDialog ends it with that result.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(disposables);
            });
        }
    }
}
