/*
 * Checks that updating licence keys on an automation account with no module licence fails for each
 * connection and stores nothing. It seeds two connections of one connection type into the
 * automation database and runs the update through a licence service wired by hand. It then reads
 * the connections back from a fresh context to confirm that no LicenseKey field was added.
 */
using System.IO;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Exceptions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Microsoft.EntityFrameworkCore;
using Splat;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Licensing;

/// <summary>
/// Update License Keys on an automation account: without a module licence no connection gets a
/// key, and nothing is written back.
/// </summary>
public class LicenseKeyTests
{
    [Fact]
    public async Task UpdateLicenseKeys_WithoutAModuleLicence_IsRefusedForEveryConnection()
    {
        // AppData.Use is called before the database factory is built, so that the factory and the
        // services below work on the test's application data.
        AppData.Use();
        var database = new AutomationDbContextFactory();
        var subscription = new Subscription(Guid.NewGuid().ToString(), "Production") { ResourceId = "/subscriptions/1", TenantId = Guid.NewGuid() };
        var account = new AutomationAccount("Operations") { ResourceId = "/subscriptions/1/automationAccounts/Operations", Subscription = subscription };
        var type = new AutomationConnectionType("ServiceDesk") { ResourceId = "/subscriptions/1/automationAccounts/Operations/connectionTypes/ServiceDesk", Account = account };
        using (var context = database.CreateDbContext())
        {
            // Two connections on the same account and type, so the refusal must be reported once
            // for each connection.
            foreach (var name in new[] { "Service desk", "Service desk (test)" })
            {
                context.Connections.Add(new AutomationConnection(name)
                {
                    ResourceId = $"/subscriptions/1/automationAccounts/Operations/connections/{name}",
                    Account = account,
                    ConnectionType = type,
                    ConnectionTypeName = type.Name,
                    FieldValues = { ["Server"] = "sd01" },
                });
            }

            context.SaveChanges();
        }

        // The licence folder is a new temporary directory, so no module licence can be found.
        var result = await CreateLicenseService(database).UpdateLicenseKeysAsync(account);

        Assert.True(result.IsFailed);
        // One error is expected per connection, carrying its name. The messages are sorted because
        // their order isn't asserted, and "Service desk" sorts before "Service desk (test)"
        // because it is a prefix of it.
        Assert.Equal(new[] { "Service desk", "Service desk (test)" }, result.Errors.Select(x => x.Message).Order());
        using (var context = database.CreateDbContext())
        {
            // AsNoTracking together with a new context makes this read what was saved, not
            // entities still held in memory.
            Assert.All(context.Connections.AsNoTracking(), x => Assert.False(x.FieldValues.ContainsKey("LicenseKey")));
        }
    }

    /// <summary>
    /// The licence service as the bootstrapper builds it, on an empty licence folder.
    /// </summary>
    private static LicenseService CreateLicenseService(AutomationDbContextFactory automation)
    {
        var fileService = new FileService();
        var messageService = new MessageService(Locator.Current);
        var tenants = new TenantService(fileService, messageService, new MainDbContextFactory(), automation);
        var azure = new AzureService(automation, Locator.Current.GetService<IAzureResourceRegistry>()!, messageService, tenants, new UserOptions());
        // A fresh temporary subdirectory gives each call an empty licence folder of its own.
        var folder = Directory.CreateTempSubdirectory().FullName;
        return new LicenseService(folder, automation, azure, new ModulesService(fileService), fileService);
    }
}
