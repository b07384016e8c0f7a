/*
 * Shows the application status bar from a StatusBarViewModel: connection status, a status message,
 * the repository name and path, the branch, the count of un-pushed commits, the count of changes,
 * and the license state. Every binding is made on activation and disposed on deactivation. Most
 * values flow through one-way bindings with small converters that choose the text, tooltip or
 * visibility. The license state is handled in code instead, because one value drives three
 * indicators and the days-remaining text together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views {
    public abstract class StatusBarViewBase : ReactiveUserControl<StatusBarViewModel> { }

    public partial class StatusBarView {
        public StatusBarView() {
            InitializeComponent();

            this.WhenActivated(cleanUp => {
                                   // Pushes ViewModel into DataContext, so bindings declared in
                                   // XAML resolve against the same object.
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this, x => x.DataContext)
                                       .DisposeWith(cleanUp);

                                   // The property chain emits when either ViewModel or its
                                   // AppLicenseStatus changes, so the license indicators follow
                                   // both.
                                   this.WhenAnyValue(x => x.ViewModel.AppLicenseStatus)
                                       .Subscribe(OnLicenseStatusChanged)
                                       .DisposeWith(cleanUp);

                                   this.OneWayBind(ViewModel, vm => vm.ConnectionStatus, v => v.ConnectionStatusText.Text)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusMessageText.Text)
                                       .DisposeWith(cleanUp);
                                   // A null repository shows empty text here, and the next binding
                                   // gives it an empty tooltip.
                                   this.OneWayBind(ViewModel, vm => vm.Repository, v => v.RepositoryTextBlock.Text,
                                                   x => x?.Name ?? string.Empty)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.Repository, v => v.RepositoryTextBlock.ToolTip,
                                                   x => x?.Path ?? string.Empty)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.Branch, v => v.BranchTextBlock.Text)
                                       .DisposeWith(cleanUp);

                                   this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountTextBlock.Text)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountPanel.ToolTip,
                                                   FormatAheadCountTooltip)
                                       .DisposeWith(cleanUp);
                                   // Hidden keeps the panel's layout space, unlike Collapsed. Null
                                   // is also hidden, because null > 0 evaluates to false for an
                                   // int?.
                                   this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountPanel.Visibility,
                                                   v => v > 0 ? Visibility.Visible : Visibility.Hidden)
                                       .DisposeWith(cleanUp);

                                   // The teams panel is shown only while a repository is set.
                                   this.OneWayBind(ViewModel, vm => vm.Repository, v => v.TeamsPanel.Visibility,
                                                   x => x == null ? Visibility.Collapsed : Visibility.Visible)
                                       .DisposeWith(cleanUp);

                                   // Zero changes removes the panel from layout altogether.
                                   this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesPanel.Visibility,
                                                   x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesTextBlock.Text)
                                       .DisposeWith(cleanUp);
                                   this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesPanel.ToolTip,
                                                   FormatChangesTooltip)
                                       .DisposeWith(cleanUp);
                               });
        }

        /// <summary>
        /// For example, null gives an empty string, 1 gives "1 un-pushed commit" and 3 gives "3
        /// un-pushed commits".
        /// </summary>
        private static string FormatAheadCountTooltip(int? value) {
            return value switch {
                null => string.Empty,
                1 => "1 un-pushed commit",
                _ => $"{value} un-pushed commits"
            };
        }

        /// <summary>
        /// For example, 0 gives "No changes", 1 gives "1 change" and 4 gives "4 changes".
        /// </summary>
        private static string FormatChangesTooltip(int changeCount) {
            return changeCount switch {
                0 => "No changes",
                1 => "1 change",
                _ => $"{changeCount} changes"
            };
        }

        /// <summary>
        /// Exactly one of LicenseInfo, LicenseAlert and LicenseError is made visible on each call.
        /// </summary>
        private void OnLicenseStatusChanged(Models.Licensing.AppLicenseStatus licenseStatus) {
            // A missing, invalid or expired license is tested first, so an expired license shows
            // the error even if it would also count as nearing expiration.
            if (licenseStatus == null || !licenseStatus.IsValid || licenseStatus.IsExpired) {
                LicenseInfo.Visibility = Visibility.Collapsed;
                LicenseAlert.Visibility = Visibility.Collapsed;
                LicenseError.Visibility = Visibility.Visible;
            } else {
                if (licenseStatus.IsNearingExpiration) {
                    LicenseInfo.Visibility = Visibility.Collapsed;
                    LicenseAlert.Visibility = Visibility.Visible;
                    LicenseError.Visibility = Visibility.Collapsed;

                    LicenseAlert.ToolTip = licenseStatus.ToString();

                    // For example, 0 days gives "License expires today", 1 gives "License expires
                    // tomorrow" and 5 gives "License expires in 5 days".
                    switch (licenseStatus.DaysRemaining) {
                        case 0:
                            DaysRemainingText.Text = "License expires today";
                            break;
                        case 1:
                            DaysRemainingText.Text = "License expires tomorrow";
                            break;
                        default:
                            DaysRemainingText.Text = $"License expires in {licenseStatus.DaysRemaining} days";
                            break;
                    }
                } else {
                    LicenseInfo.Visibility = Visibility.Visible;
                    LicenseAlert.Visibility = Visibility.Collapsed;
                    LicenseError.Visibility = Visibility.Collapsed;

                    LicenseInfo.ToolTip = licenseStatus.ToString();

                    // Clears any days-remaining text left over from an earlier nearing-expiration
                    // state.
                    DaysRemainingText.Text = string.Empty;
                }
            }
        }
    }
}
