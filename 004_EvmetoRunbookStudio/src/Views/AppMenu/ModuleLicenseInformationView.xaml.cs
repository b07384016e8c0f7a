/*
 * Lists module licenses in a user control and opens the details of the active one. The list's data
 * source comes from the view model. The active item syncs both ways with ActiveModuleLicense, and
 * the key and mouse handlers below read that property. Buttons run the add and request license
 * commands, and all bindings are released on deactivation.
 */
using System.Windows.Input;
using System.Reactive.Linq;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.Models.Licensing;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu;

/// <summary>
/// A non-generic base gives the XAML root element a type it can name, since XAML cannot name a
/// generic base class directly.
/// </summary>
public abstract class ModuleLicenseInformationViewBase :
    ReactiveUserControl<ModuleLicenseInformationViewModel>;

public partial class ModuleLicenseInformationView : ModuleLicenseInformationViewBase
{
    public ModuleLicenseInformationView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.ViewModel));

            d(this.OneWayBind(ViewModel, vm => vm.ModuleLicenses, v => v.ModuleLicenseList.DataSource));

            d(this.Bind(ViewModel, vm => vm.ActiveModuleLicense, v => v.ModuleLicenseList.ActiveDataItem));

            d(this.BindCommand(ViewModel, vm => vm.AddLicense, v => v.AddLicenseButton));

            d(this.BindCommand(ViewModel, vm => vm.RequestLicense, v => v.RequestLicenseButton));
        });
    }

    private void ModuleLicenseList_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter opens details, and e.Handled is never set, so the key still travels on to
        // other handlers.
        if (e.Key != Key.Enter)
        {
            return;
        }

        // If no view model is set or no license is active, nothing happens.
        if (ViewModel?.ActiveModuleLicense is not { } activeModuleLicense)
        {
            return;
        }

        ViewModel?.ShowLicenseInformation(activeModuleLicense);
    }

    private void ModuleLicenseList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The click position is never checked, so a double-click anywhere in the list opens
        // whichever license is active.
        if (ViewModel?.ActiveModuleLicense is { } activeModuleLicense)
        {
            ViewModel?.ShowLicenseInformation(activeModuleLicense);
        }
    }
}
