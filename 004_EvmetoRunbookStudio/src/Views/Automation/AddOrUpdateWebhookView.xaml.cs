/*
 * Connects a dialog for creating or editing a webhook to its view model through ReactiveUI
 * bindings that are set up only once the view activates. Every binding is handed to the disposal
 * callback d, so each one is released when the view deactivates. IsNewWebhook drives the window
 * title, whether the name and expiration fields can be edited and whether the URL group is shown.
 * Name, expiry, enabled flag, host choice and dialog result are bound two-way, while the OK and
 * copy-URL buttons are bound to commands.
 */
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation {
    
    public partial class AddOrUpdateWebhookView : AddOrUpdateWebhookViewModelBase {
        
        /// <summary>
        /// InitializeComponent has to run before WhenActivated, since the bindings point at named
        /// controls that the XAML creates.
        /// </summary>
        public AddOrUpdateWebhookView() {
            this.InitializeComponent();
            ReactiveUI.WpfViewForMixins.WhenActivated<AddOrUpdateWebhookView>(this, d => {
                // Pushes the current ViewModel into DataContext, and again each time it changes,
                // so bindings written in XAML see the same object as the code bindings.
                d(ReactiveUI.PropertyBindingMixins.BindTo<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, object>(ReactiveUI.WhenAnyMixin.WhenAnyValue<AddOrUpdateWebhookView, AddOrUpdateWebhookViewModel>(this, x => x.ViewModel), this, x => x.DataContext, null, null));
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, bool, string>(this, this.ViewModel, vm => vm.IsNewWebhook, v => v.Title, x => {
                    return (x ? "New Webhook" : "Edit Webhook");
                }));
                // Name and expiration stay editable only while creating: with IsNewWebhook false
                // the converter returns true and the field becomes read-only.
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, bool, bool>(this, this.ViewModel, vm => vm.IsNewWebhook, v => v.NameField.IsReadOnly, x => {
                    return !x;
                }));
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, bool, bool>(this, this.ViewModel, vm => vm.IsNewWebhook, v => v.ExpirationField.IsReadOnly, x => {
                    return !x;
                }));
                // The host list fills the run-on combo box, and the two-way binding further down
                // writes the picked item back to RunOn.
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, System.Collections.Generic.IEnumerable<string>, System.Collections.IEnumerable>(this, this.ViewModel, vm => vm.Hosts, v => v.RunOnField.ItemsSource, null, null));
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, System.Collections.Generic.IEnumerable<RunbookJobParameterViewModel>, System.Collections.IEnumerable>(this, this.ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource, null, null));
                // Each control is paired with a string key passed to BindValidation, and the view
                // model is cast explicitly, so it must implement IHasValidationResult or the cast
                // throws.
                d(Evmeto.RunbookStudio.Extensions.ValidationBindingExtensions.BindValidation(this, ((Evmeto.RunbookStudio.ViewModels.IHasValidationResult)(this.ViewModel)), v => v.NameField, "WebhookName"));
                d(Evmeto.RunbookStudio.Extensions.ValidationBindingExtensions.BindValidation(this, ((Evmeto.RunbookStudio.ViewModels.IHasValidationResult)(this.ViewModel)), v => v.RunOnField, "RunOn"));
                d(Evmeto.RunbookStudio.Extensions.ValidationBindingExtensions.BindValidation(this, ((Evmeto.RunbookStudio.ViewModels.IHasValidationResult)(this.ViewModel)), v => v.ExpirationField, "ExpiryTime"));
                // The no-parameters label is visible only when the count is exactly zero; a count
                // of 2 collapses it.
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, int, System.Windows.Visibility>(this, this.ViewModel, vm => vm.ParameterCount, v => v.NoParametersLabel.Visibility, x => {
                    return (x == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                }));
                // The URL group is shown only for a new webhook, which matches the copy button
                // below being reachable only in that case.
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, bool, System.Windows.Visibility>(this, this.ViewModel, vm => vm.IsNewWebhook, v => v.UrlGroup.Visibility, x => {
                    return (x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                }));
                d(ReactiveUI.PropertyBindingMixins.OneWayBind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, string, string>(this, this.ViewModel, vm => vm.Uri, v => v.UrlField.Text, null, null));
                d(ReactiveUI.PropertyBindingMixins.Bind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, string, string>(this, this.ViewModel, vm => vm.WebhookName, v => v.NameField.Text, null, null, null));
                d(ReactiveUI.PropertyBindingMixins.Bind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, System.Nullable<System.DateTime>, System.Nullable<System.DateTime>>(this, this.ViewModel, vm => vm.ExpiryTime, v => v.ExpirationField.DateTimeValue, null, null, null));
                // IsChecked is a nullable bool while IsEnabled is a plain bool, so the binding
                // converts between the two types.
                d(ReactiveUI.PropertyBindingMixins.Bind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, bool, System.Nullable<bool>>(this, this.ViewModel, vm => vm.IsEnabled, v => v.IsEnabledButton.IsChecked, null, null, null));
                d(ReactiveUI.PropertyBindingMixins.Bind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, string, object>(this, this.ViewModel, vm => vm.RunOn, v => v.RunOnField.SelectedItem, null, null, null));
                d(ReactiveUI.CommandBinder.BindCommand<AddOrUpdateWebhookView, AddOrUpdateWebhookViewModel, ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>, System.Windows.Controls.Button>(this, this.ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(ReactiveUI.CommandBinder.BindCommand<AddOrUpdateWebhookView, AddOrUpdateWebhookViewModel, System.Windows.Input.ICommand, System.Windows.Controls.Button>(this, this.ViewModel, vm => vm.CopyWebhookUrl, v => v.CopyUrlButton));
                // Two-way, so when the view model sets DialogResult, that value reaches the view's
                // DialogResult as well.
                d(ReactiveUI.PropertyBindingMixins.Bind<AddOrUpdateWebhookViewModel, AddOrUpdateWebhookView, System.Nullable<bool>, System.Nullable<bool>>(this, this.ViewModel, vm => vm.DialogResult, v => v.DialogResult, null, null, null));
            });
        }
    }
}
