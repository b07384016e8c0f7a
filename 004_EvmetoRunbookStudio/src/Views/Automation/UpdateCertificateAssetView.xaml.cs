/*
 * Shows a certificate asset's read-only details and lets the user edit its description. While the
 * view is active, each binding is handed to the activation callback so that it is disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

public partial class UpdateCertificateAssetView
{
    public UpdateCertificateAssetView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(
                ViewModel,
                vm => vm.CertificateName,
                v => v.CertificateNameField.Text));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.Thumbprint,
                v => v.ThumbprintField.Text));

            // A null expiration shows as Never. Otherwise the value is converted to UTC, printed
            // in the current culture's general date/time pattern and given a GMT suffix.
            d(this.OneWayBind(
                ViewModel,
                vm => vm.Expiration,
                v => v.ExpirationField.Text,
                x => x.HasValue ? $"{x.Value.ToUniversalTime():G} GMT" : "Never"));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.IsExportable,
                v => v.ExportableField.Text,
                x => x ? "Yes" : "No"));

            // Description and DialogResult are the only two-way bindings here; the other fields
            // only display view-model values.
            d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionField.Text));
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            d(this.BindCommand(ViewModel, vm => vm.CopyThumbprint, v => v.CopyThumbprintButton));
            d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveButton));
        });
    }
}
