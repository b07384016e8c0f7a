/*
 * Runs the application and smart-module licence checks against an empty licence folder and
 * confirms each one ends refused. Create deletes and recreates the shared licence folder before
 * wiring the services, so each test starts without licence files. One test puts a file into the
 * folder itself, to reach the validation path directly.
 */
using System.IO;
using Evmeto.Management.Common.Exception;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Licensing;

/// <summary>
/// The licence checks as the bootstrapper runs them. No licence key exists, so every licence is
/// refused; none of these paths asks the Discovery program for the system id.
/// </summary>
public class LicenseServiceTests
{
    [Fact]
    public async Task ApplicationLicence_WithoutALicenceFile_EndsInvalid()
    {
        var (licenses, _) = Create();

        // With no file the status is not valid but also not expired, and the message names the
        // missing file.
        Assert.False(await licenses.ValidateApplicationLicense());

        Assert.False(licenses.AppLicenseStatus!.IsValid);
        Assert.False(licenses.AppLicenseStatus.IsExpired);
        Assert.Contains("No license file was found", licenses.ErrorMessage);
    }

    [Fact]
    public async Task ApplicationLicence_WithAMadeUpFile_EndsInvalid_AndIsNotInstalled()
    {
        var (licenses, _) = Create();
        var madeUp = Path.Combine(Directory.CreateTempSubdirectory().FullName, "RunbookStudio.kasl");
        // A well-formed file that carries no valid licence.
        File.WriteAllText(madeUp, "<License Type=\"Enterprise\" Expiration=\"2099-01-01\" />");

        // The refused file must not be copied into the licence folder.
        Assert.Throws<RunbookStudioException>(() => licenses.AddApplicationLicense(madeUp));
        Assert.Empty(Directory.GetFiles(licenses.LicenseFolder));

        // Copied in directly, bypassing AddApplicationLicense, so validation itself must reject
        // the file.
        File.Copy(madeUp, Path.Combine(licenses.LicenseFolder, "RunbookStudio.kasl"));
        Assert.False(await licenses.ValidateApplicationLicense());
        Assert.False(licenses.AppLicenseStatus!.IsValid);
        Assert.StartsWith("Unable to find a valid Runbook Studio license.", licenses.ErrorMessage);
    }

    [Fact]
    public async Task SmartModuleLicence_MadeUp_EndsUnlicensed()
    {
        var (licenses, _) = Create();
        // A module licence file with no modules leaves the list of smart-module licences empty.
        File.WriteAllText(Path.Combine(licenses.LicenseFolder, "Modules.kaml"), "<Modules />");
        var subscription = new Subscription(Guid.NewGuid().ToString(), "Production") { ResourceId = "/subscriptions/1", TenantId = Guid.NewGuid() };

        Assert.False(await licenses.ValidateModuleLicenses());
        Assert.Empty(licenses.SmartModuleLicenses.Items);
        // Checking any module id against a subscription then throws instead of returning.
        await Assert.ThrowsAsync<LicensingException>(() => licenses.ValidateModuleAsync(Guid.NewGuid(), subscription));
    }

    [Fact]
    public async Task RunbookUpload_IsRefusedWithoutAValidLicence()
    {
        var (licenses, azure) = Create();
        // An active account is set so the upload check has an account to look at. It is refused
        // both before and after a failed validation.
        azure.ActiveAutomationAccount = new AutomationAccount("Operations") { ResourceId = "/subscriptions/1/automationAccounts/Operations" };

        Assert.False(licenses.IsRunbookUploadAllowed("Cleanup"));

        await licenses.ValidateApplicationLicense();
        Assert.False(licenses.IsRunbookUploadAllowed("Cleanup"));
    }

    /// <summary>
    /// The licence service as the bootstrapper builds it, on an empty licence folder.
    /// </summary>
    private static (LicenseService, AzureService) Create()
    {
        AppData.Use();
        var folder = ApplicationFolders.Licenses;
        // The recursive delete below runs only once the folder is known to lie under the temporary
        // path.
        Assert.StartsWith(Path.GetTempPath(), folder);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }

        var fileService = new FileService();
        var messageService = new MessageService(Locator.Current);
        var automation = new AutomationDbContextFactory();
        var tenants = new TenantService(fileService, messageService, new MainDbContextFactory(), automation);
        var azure = new AzureService(new AutomationDbContextFactory(), Locator.Current.GetService<IAzureResourceRegistry>()!, messageService, tenants, new UserOptions());

        fileService.CreateDirectory(folder);
        return (new LicenseService(folder, automation, azure, new ModulesService(fileService), fileService), azure);
    }
}
