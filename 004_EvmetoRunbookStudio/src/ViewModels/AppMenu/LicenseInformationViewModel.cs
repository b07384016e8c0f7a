/*
 * Composes the license dialog from two child view models, one for the application license and one
 * for module licenses, and builds both from the same services. The module child is exposed as
 * IDisposable, and Dispose releases it before the base class disposes.
 */
using System;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class LicenseInformationViewModel : DialogWindowBase
{
    public LicenseInformationViewModel(IDialogService dialogService,
        IFileService fileService,
        ILicenseService licenseService,
        IMessageService messageService)
        : base(messageService)
    {
        EnsureThat.EnsureArg.IsNotNull(licenseService, nameof(licenseService));
        EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        ApplicationLicenseInformation = new AppLicenseInformationViewModel(dialogService, fileService, licenseService, messageService);
        ModuleLicenseInformation = new ModuleLicenseInformationViewModel(dialogService, licenseService);
    }

    public object ApplicationLicenseInformation { get; }

    /// <summary>
    /// Typed as IDisposable, which lets Dispose below release it without a cast.
    /// </summary>
    public IDisposable ModuleLicenseInformation { get; }

    protected override void Dispose(bool disposing)
    {
        ModuleLicenseInformation?.Dispose();
        base.Dispose(disposing);
    }
}
