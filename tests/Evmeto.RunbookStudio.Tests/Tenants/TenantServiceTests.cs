using System.IO;
using DynamicData;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Tenants;

/// <summary>
/// Manage Tenants: the tenant service on the main database, as the bootstrapper builds and starts it.
/// (The dialogs' view models save under the busy cursor and ask through message boxes, which need
/// Windows' native side.)
/// </summary>
public class TenantServiceTests
{
    [Fact]
    public async Task Tenants_AreAddedUpdatedDeleted_AndExportedIntoAnotherDatabase()
    {
        AppData.Use();
        var tenants = await StartAsync();
        var contoso = new Tenant("Contoso") { TenantId = Guid.NewGuid(), ApplicationId = Guid.NewGuid() };
        tenants.AddOrUpdate(contoso);
        tenants.AddOrUpdate(new Tenant("Fabrikam") { TenantId = Guid.NewGuid(), ApplicationId = Guid.NewGuid() });
        Assert.Same(contoso, tenants.ActiveTenant);

        contoso.ApplicationId = Guid.NewGuid();
        tenants.AddOrUpdate(contoso);
        tenants.Delete(tenants.FindByName("Fabrikam"));

        var restarted = await StartAsync("Contoso");
        var saved = Assert.Single(restarted.Connect().AsObservableCache().Items);
        Assert.Equal((contoso.TenantId, contoso.ApplicationId), (saved.TenantId, saved.ApplicationId));
        Assert.Same(saved, restarted.ActiveTenant);

        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tenants.json");
        await restarted.ExportAsync(file);
        AppData.Use();
        await (await StartAsync()).ImportAsync(file, overwrite: false);

        var imported = Assert.Single((await StartAsync()).Connect().AsObservableCache().Items);
        Assert.Equal(("Contoso", contoso.TenantId, contoso.ApplicationId), (imported.Name, imported.TenantId, imported.ApplicationId));
        Assert.Equal($"ms-appx-web://Microsoft.AAD.BrokerPlugin/{contoso.ApplicationId}", imported.RedirectUri);
    }

    /// <summary>
    /// A file that names one tenant twice holds one tenant in the list; once it is deleted there,
    /// it must not come back at the next start.
    /// </summary>
    [Fact]
    public async Task Import_OfAFileNamingATenantTwice_KeepsOneTenant()
    {
        AppData.Use();
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tenants.json");
        File.WriteAllText(file, $$"""
            [ { "Name": "Contoso", "TenantId": "{{Guid.NewGuid()}}" },
              { "Name": "Contoso", "TenantId": "{{Guid.NewGuid()}}" } ]
            """);
        var tenants = await StartAsync();

        await tenants.ImportAsync(file, overwrite: true);
        Assert.Equal(1, tenants.TenantCount);
        tenants.Delete(tenants.FindByName("Contoso"));

        Assert.Equal(0, (await StartAsync()).TenantCount);
    }

    /// <summary>
    /// Editing a tenant's name in Manage Tenants changes the selected tenant in place; the list
    /// then holds it once, under its new name, and deleting it leaves none.
    /// </summary>
    [Fact]
    public async Task Rename_OfATenant_KeepsOneTenant_UnderTheNewName()
    {
        AppData.Use();
        var tenants = await StartAsync();
        var contoso = new Tenant("Contoso") { TenantId = Guid.NewGuid(), ApplicationId = Guid.NewGuid() };
        tenants.AddOrUpdate(contoso);

        contoso.Name = "Contoso Ltd";
        tenants.AddOrUpdate(contoso);

        Assert.Equal(["Contoso Ltd"], tenants.Connect().AsObservableCache().Items.Select(x => x.Name));
        tenants.Delete(contoso);
        Assert.Equal(0, tenants.TenantCount);
    }

    /// <summary>
    /// The tenant service as the bootstrapper builds and starts it.
    /// </summary>
    private static async Task<TenantService> StartAsync(string? activeTenant = null)
    {
        var tenants = new TenantService(new FileService(), new MessageService(Locator.Current), new MainDbContextFactory(), new AutomationDbContextFactory());
        await tenants.InitializeAsync(activeTenant);
        return tenants;
    }
}
