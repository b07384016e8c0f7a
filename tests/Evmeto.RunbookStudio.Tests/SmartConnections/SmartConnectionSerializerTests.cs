/*
 * Checks the password-protected smart-connection export files: round trips, refusals of a wrong
 * password or foreign content, an empty export, and the older field format. Files are written
 * either by SmartConnectionSerializer.Export or directly with FileService.CreateSecureZipFile, to
 * imitate other content. One test runs the import dialog against a message service that records
 * errors instead of showing them.
 */
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Security;
using System.Text;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Tests.Documents;
using Evmeto.RunbookStudio.Tests.VersionControl;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.SmartConnections;

/// <summary>
/// The smart-connection export and import files, as SmartConnectionService writes and reads them,
/// and the import dialog that reads them.
/// </summary>
public class SmartConnectionSerializerTests
{
    [Fact]
    public void ExportedConnections_AreImportedBackWithThePassword()
    {
        var file = NewFile();
        var tenantId = Guid.NewGuid();
        var created = new DateTimeOffset(2026, 3, 1, 8, 30, 0, TimeSpan.Zero);
        var connections = new[]
        {
            new SmartConnection { Name = "Service desk", Module = "ServiceDesk", ConnectionType = "ServiceDeskConnection", TenantId = tenantId, TenantName = "Contoso", CreationTime = created, Values = { ["Server"] = "sd01", ["Password"] = "s3cret" } },
            new SmartConnection { Name = "Mail", Module = "Mail", ConnectionType = "MailConnection", Description = "Outgoing mail", Values = { ["Host"] = "smtp01" } },
        };

        // Each call uses a new serializer, so nothing carries over from the export to the import
        // in memory.
        new SmartConnectionSerializer().Export(file, Password("Export-2026"), connections);

        var imported = new SmartConnectionSerializer().Import(file, Password("Export-2026"));

        // Order is kept, and the password value comes back in plain text.
        Assert.Equal(["Service desk", "Mail"], imported.Select(c => c.Name));
        Assert.Equal("sd01", imported[0].Values["Server"]);
        Assert.Equal("s3cret", imported[0].Values["Password"]);
        Assert.Equal(tenantId, imported[0].TenantId);
        Assert.Equal(created, imported[0].CreationTime);
        Assert.Equal("MailConnection", imported[1].ConnectionType);
        // A connection exported without a tenant imports with a null TenantId.
        Assert.Null(imported[1].TenantId);
    }

    [Fact]
    public void Import_WithAWrongPassword_IsRefused()
    {
        var file = NewFile();
        var connection = new SmartConnection { Name = "Service desk", Module = "ServiceDesk", Values = { ["Server"] = "sd01" } };
        new SmartConnectionSerializer().Export(file, Password("Export-2026"), [connection]);

        // The passwords differ only in the case of one letter, so the check is case-sensitive.
        Assert.Throws<RunbookStudioSerializationException>(() => new SmartConnectionSerializer().Import(file, Password("export-2026")));
    }

    [Fact]
    public void Import_OfAZipThatHoldsNoExport_IsRefused()
    {
        var file = NewFile();
        // A zip sealed with the right password whose single entry is a script, not an export.
        new FileService().CreateSecureZipFile(Encoding.UTF8.GetBytes("Get-Process"), "Restart.ps1", file, Password("Export-2026"));

        Assert.Throws<RunbookStudioSerializationException>(() => new SmartConnectionSerializer().Import(file, Password("Export-2026")));
    }

    [Fact]
    public async Task ImportDialog_WithAWrongPassword_ShowsTheError()
    {
        var file = NewFile();
        new SmartConnectionSerializer().Export(file, Password("Export-2026"), [new SmartConnection { Name = "Service desk", Module = "ServiceDesk" }]);
        Studio.Start();
        var messages = new GitTests.NoWindows();
        // Registered after Studio.Start, so this recorder is the message service the dialog
        // resolves, because Splat returns the last registration.
        Locator.CurrentMutable.RegisterConstant<IMessageService>(messages);
        var dialog = (ImportSmartConnectionsViewModel)new ViewModelFactory(Locator.Current).CreateImportSmartConnectionsViewModel();
        dialog.FilePath = file;
        dialog.Password = Password("export-2026");

        await dialog.SaveAndClose.Execute();

        // A failed import leaves the dialog open and reports exactly one error.
        Assert.False(dialog.DialogResult);
        Assert.Single(messages.Errors);
    }

    [Fact]
    public void ExportOfATenantWithoutConnections_ImportsBackEmpty()
    {
        var file = NewFile();

        new SmartConnectionSerializer().Export(file, Password("Export-2026"), []);

        // An empty export comes back as an empty list, not as an error.
        Assert.Empty(new SmartConnectionSerializer().Import(file, Password("Export-2026")));
    }

    [Fact]
    public void Import_OfTheOldFieldFormat_KeepsThePlainFieldNames()
    {
        var file = NewFile();
        // In the old format each value is keyed by module and field and holds a Name/Value pair.
        // The JSON is stored Base64-encoded under the entry name shown.
        const string json = """{"Connections":[{"Name":"Service desk","Module":"ServiceDesk","Values":{"ServiceDesk.Server":{"Name":"Server","Value":"sd01"}}}]}""";
        new FileService().CreateSecureZipFile(Encoding.UTF8.GetBytes(json.ToBase64String()), "RunbookStudio-SmartConnections", file, Password("Export-2026"));

        var imported = new SmartConnectionSerializer().Import(file, Password("Export-2026")).Single();

        Assert.Equal("sd01", imported.Values["Server"]);
        // Only the plain field name survives, with no key left over from the old format.
        Assert.Single(imported.Values);
    }

    /// <summary>
    /// Each file sits in its own temporary folder.
    /// </summary>
    private static string NewFile() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "connections.zip");

    /// <summary>
    /// NetworkCredential turns the text into the SecureString that Export and Import take.
    /// </summary>
    private static SecureString Password(string text) => new NetworkCredential(string.Empty, text).SecurePassword;
}
