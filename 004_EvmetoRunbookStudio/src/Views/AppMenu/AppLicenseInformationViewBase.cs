/*
 * Gives the license information view a non-generic base type tied to its view model.
 */
using System.Windows;
using FluentResults;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public abstract class AppLicenseInformationViewBase : ReactiveUserControl<AppLicenseInformationViewModel>
    {
    }
}
