/*
 * Shows license details in a window that implements IViewFor itself rather than deriving from
 * ReactiveWindow. Its ViewModel is backed by a dependency property. On activation it hands nested
 * view models to the two child license views, binds the OK button to the close command and keeps
 * DialogResult in sync both ways.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu;

public partial class LicenseInformationView : Window,
    IViewFor<LicenseInformationViewModel>
{
    /// <summary>
    /// Registered as a dependency property, so ViewModel lives in the WPF property system and can
    /// be set or bound like any other window property.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(LicenseInformationViewModel), typeof(LicenseInformationView));

    public LicenseInformationView()
    {
        InitializeComponent();

        this.WhenActivated(
            d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.ViewModel));

                d(this.OneWayBind(ViewModel,
                    vm => vm.Close,
                    v => v.Ok.Command));

                // Each child view gets its own view model this way, and its own activation
                // bindings then drive what it shows.
                d(this.OneWayBind(ViewModel,
                    vm => vm.ApplicationLicenseInformation,
                    v => v.ApplicationLicenseInformation.ViewModel));

                d(this.OneWayBind(ViewModel,
                    vm => vm.ModuleLicenseInformation,
                    v => v.ModuleLicenseInformation.ViewModel));

                d(this.Bind(ViewModel,
                    vm => vm.DialogResult,
                    v => v.DialogResult));
            }
        );
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // A null value passes through, but a non-null object of another type makes the cast throw
        // InvalidCastException.
        set => ViewModel = (LicenseInformationViewModel?)value;
    }

    public LicenseInformationViewModel? ViewModel
    {
        get => (LicenseInformationViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
