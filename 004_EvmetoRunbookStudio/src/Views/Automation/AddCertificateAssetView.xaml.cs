/*
 * Connects a certificate asset dialog to its ReactiveUI view model. On activation, every binding,
 * validation link and command hookup is registered with the activation disposable, so all are
 * released together on deactivation. Name, description, file path, password and exportable flag
 * bind both ways. One-way bindings set the title and enabled states from the edited asset and
 * certificate type. Clicking the path box or the open button runs the view model's open-file
 * command.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Interaction logic for AddCertificateAssetView.xaml
/// </summary>
public partial class AddCertificateAssetView
{
    public AddCertificateAssetView()
    {
        InitializeComponent();

        Loaded += (_, _) =>
        {
            // Focus is deferred to Loaded because the text box cannot take keyboard focus before
            // the view is shown.
            CertificateName.Focus();
        };

        this.WhenActivated(d =>
        {
            // Mirroring the view model into DataContext lets plain XAML bindings resolve against
            // it too.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

            d(this.BindCommand(ViewModel,
                vm => vm.SaveAndClose,
                v => v.OkButton));

            d(this.OneWayBind(ViewModel, vm => vm.CertificateAsset, v => v.Title, x => x == null ? "New Certificate" : "Edit Certificate"));
            // A null asset means a new certificate, so the name is editable only when creating and
            // is fixed when editing.
            d(this.OneWayBind(ViewModel, vm => vm.CertificateAsset, v => v.CertificateName.IsEnabled, x => x == null));
            // Only Pfx content carries a password and key export option, so any other type greys
            // out both controls.
            d(this.OneWayBind(ViewModel, vm => vm.CertificateType, v => v.PasswordField.IsEnabled, x => x == System.Security.Cryptography.X509Certificates.X509ContentType.Pfx));
            d(this.OneWayBind(ViewModel, vm => vm.CertificateType, v => v.IsExportable.IsEnabled, x => x == System.Security.Cryptography.X509Certificates.X509ContentType.Pfx));
            d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePath.ToolTip));

            d(this.BindValidation(ViewModel, vm => vm.CertificateName, v => v.CertificateName));
            d(this.BindValidation(ViewModel, vm => vm.Password, v => v.PasswordField));
            d(this.BindValidation(ViewModel, vm => vm.Description, v => v.Description));
            d(this.BindValidation(ViewModel, vm => vm.FilePath, v => v.FilePathDecorator));

            d(this.Bind(ViewModel, vm => vm.CertificateName, v => v.CertificateName.Text));
            d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
            d(this.Bind(ViewModel, vm => vm.FilePath, v => v.FilePath.Text));
            d(this.Bind(ViewModel, vm => vm.Password, v => v.PasswordField.Password));
            d(this.Bind(ViewModel, vm => vm.IsExportable, v => v.IsExportable.IsChecked));

            // Binding DialogResult lets the view model end the dialog by setting the result.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            // The window-level mouse event is filtered to clicks whose original source is the path
            // box itself.
            d(Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => MouseLeftButtonDown += h, h => MouseLeftButtonDown -= h)
                .Where(x => x.EventArgs.OriginalSource.Equals(FilePath)).Select(_ => Unit.Default).InvokeCommand(ViewModel, x => x.OpenFile));
        });
    }

    private void OpenFile_OnClick(object sender, RoutedEventArgs e)
    {
        // Subscribing is what starts the command, and the empty error handler keeps a failed run
        // from throwing here.
        ViewModel.OpenFile.Execute().Subscribe(_ => { }, _ => { });
        PasswordField.Focus();
    }
}
