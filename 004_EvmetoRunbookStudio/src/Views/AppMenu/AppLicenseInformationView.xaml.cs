/*
 * Shows the app's license state and wires the view model's IDs and license commands to the
 * matching controls while the view is active. Whenever the view model's LicenseStatus changes,
 * UpdateHeader rebuilds the header text and shows one of three icons. It checks the states in a
 * fixed order: missing or invalid, then expired, then nearing expiration, and otherwise valid.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables.Fluent;
using System.Windows.Controls;
using System.Windows.Documents;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AppLicenseInformationView.xaml
    /// </summary>
    public partial class AppLicenseInformationView : AppLicenseInformationViewBase
    {
        public AppLicenseInformationView()
        {
            InitializeComponent();

            // Each binding is added to cleanUp, so all of them are disposed when the view
            // deactivates and set up again on the next activation.
            this.WhenActivated(cleanUp =>
            {
                // Copying ViewModel into DataContext lets plain XAML bindings in the markup
                // resolve against the same view model.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ServerId, v => v.ServerIdText.Text).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ClientId, v => v.ClientIdText.Text).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.AddLicense, v => v.AddLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.RequestClientLicense, v => v.RequestClientLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.RequestServerLicense, v => v.RequestServerLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.CopyServerIdToClipboard, v => v.CopyServerIdButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.CopyClientIdToClipboard, v => v.CopyClientIdButton).DisposeWith(cleanUp);
                // UpdateHeader runs for the current LicenseStatus as soon as the view activates
                // and again on each later change, and a null status is passed through to it.
                this.WhenAnyValue(x => x.ViewModel.LicenseStatus).Subscribe(UpdateHeader).DisposeWith(cleanUp);
            });
        }
        private void UpdateHeader(AppLicenseStatus licenseStatus)
        {
            // Clearing the inlines first stops repeated updates from appending to the old header
            // text.
            Header.Inlines.Clear();

            // All icons start collapsed, so each branch below makes exactly one of them visible.
            ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
            WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
            ValidIcon.Visibility = System.Windows.Visibility.Collapsed;

            // The null test comes first so the property reads below never run on a missing status.
            if (licenseStatus is null || !licenseStatus.IsValid)
            {
                // Badly formatted or no license file
                ErrorIcon.Visibility = System.Windows.Visibility.Visible;

                Header.Inlines.Add("No valid Runbook Studio licenses could be found.");
                return;
            }

            // The "D" pattern formats the date as a long date in the current culture, so the
            // wording and order depend on the user's locale.
            string expiryText = licenseStatus.ExpirationDate.ToString("D", CultureInfo.CurrentCulture) ?? "-";

            // Expiry is checked before the near-expiration case, so an expired license always
            // shows the error icon, even if it is also flagged as nearing expiration.
            if (licenseStatus.IsExpired)
            {
                ErrorIcon.Visibility = System.Windows.Visibility.Visible;

                Header.Inlines.Add("Your Runbook Studio ");
                Header.Inlines.Add(new Run(licenseStatus.LicenseType) { FontWeight = System.Windows.FontWeights.Bold });
                Header.Inlines.Add(" license has expired.");
                return;
            }

            if (licenseStatus.IsNearingExpiration)
            {
                WarningIcon.Visibility = System.Windows.Visibility.Visible;

                Header.Inlines.Add("Your Runbook Studio ");
                Header.Inlines.Add(new Run(licenseStatus.LicenseType) { FontWeight = System.Windows.FontWeights.Bold });
                Header.Inlines.Add(" license is valid but expires on ");
                Header.Inlines.Add(new Run(expiryText) { FontWeight = System.Windows.FontWeights.Bold });
                Header.Inlines.Add(".");
                return;
            }

            // Reached only for a status that is valid, not expired and not nearing expiration.
            ValidIcon.Visibility = System.Windows.Visibility.Visible;

            Header.Inlines.Add("Your Runbook Studio ");
            Header.Inlines.Add(new Run(licenseStatus.LicenseType) { FontWeight = System.Windows.FontWeights.Bold });
            Header.Inlines.Add(" license is valid and will expire on ");
            Header.Inlines.Add(new Run(expiryText) { FontWeight = System.Windows.FontWeights.Bold });
            Header.Inlines.Add(".");
        }
    }
}
