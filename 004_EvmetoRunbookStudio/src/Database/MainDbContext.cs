/*
 * EF Core context for local data in an encrypted SQLite file. When it is configured, it prepares
 * the data folder, fetches the passphrase and keys the connection with it; SmartConnection values
 * go through HasJsonConversion.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Splat;

using Evmeto.RunbookStudio.Database.Configuration;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Database;

public class MainDbContext : DbContext
{
    public DbSet<GitHostProfile> GitHostProfile { get; set; }
    public DbSet<GitProfile> GitProfile { get; set; }
    public DbSet<GitRepository> GitRepositories { get; set; }
    public DbSet<RecentFileInfo> RecentFiles { get; set; }
    public DbSet<SmartConnection> SmartConnections { get; set; }
    public DbSet<Models.Automation.Tenant> Tenants { get; set; }

    public bool TestMode { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
    {
        var dbLocation = GetLocation();
        // The folder must exist before the key file and the database file are created in it.
        Directory.CreateDirectory(dbLocation);

        var databasePath = Path.Combine(dbLocation, "RunbookStudio.db");
        // A DatabaseEncryptionKeyProvider must be registered in Splat's Locator before the first
        // context is configured.
        var keyProvider = Locator.Current.GetService<DatabaseEncryptionKeyProvider>();
        var passphrase = keyProvider.GetOrCreatePassphrase(dbLocation);

        // Password makes Microsoft.Data.Sqlite key the connection, so the file is read and written
        // encrypted with this passphrase.
        options.UseSqlite($"Data Source={databasePath};Password={passphrase}");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<SmartConnection>()
            .Property(x => x.Values).HasJsonConversion();
    }

    private string GetLocation()
    {
        // Set TestMode before first use; it replaces the per-user LocalApplicationData folder.
        if (TestMode)
        {
            return Path.Combine("C:\\Trusted", "RunbookStudio.db");
        }

        var localAppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(localAppDataRoot, "Evmeto", "Runbook Studio", "Data");
    }
}
