/*
 * Checks that the main and automation database contexts each create their schema on first use,
 * keep what was saved when a fresh context reads it back, and write files that do not start with
 * the plain SQLite header. Each context is disposed before the next one opens, so both reads go
 * through new context instances rather than entities already tracked from the save.
 */
using System.IO;
using System.Text;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Database;

public class DatabaseTests
{
    [Fact]
    public void BothContexts_CreateEncryptedSchemaAndKeepWhatIsSaved()
    {
        // The folder returned here is where the test later looks for both database files.
        var dataFolder = AppData.Use();

        var main = new MainDbContextFactory();
        var automation = new AutomationDbContextFactory();

        using (var context = main.CreateDbContext())
        {
            context.SmartConnections.Add(new SmartConnection
            {
                Name = "Service desk",
                Module = "ServiceDesk",
                Values = new Dictionary<string, string> { ["Server"] = "sd01" },
            });
            context.SaveChanges();
        }

        using (var context = automation.CreateDbContext())
        {
            context.Subscriptions.Add(new Subscription(Guid.NewGuid().ToString(), "Production") { TenantId = Guid.NewGuid(), ResourceId = "/subscriptions/1" });
            context.SaveChanges();
        }

        using (var context = main.CreateDbContext())
        {
            var saved = context.SmartConnections.Single();
            Assert.Equal("sd01", saved.Values["Server"]);
        }

        using (var context = automation.CreateDbContext())
        {
            Assert.Equal("Production", context.Subscriptions.Single().Name);
        }

        // Each database file is checked on its own, so one encrypted file cannot hide an
        // unencrypted one.
        foreach (var file in new[] { "RunbookStudio.db", "Automation.db" })
        {
            var header = new byte[16];
            using (var stream = File.OpenRead(Path.Combine(dataFolder, file)))
            {
                stream.ReadExactly(header);
            }

            // An unencrypted SQLite file begins with these 16 bytes, so any other header shows the
            // file is not stored as plain SQLite.
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));
        }
    }
}
