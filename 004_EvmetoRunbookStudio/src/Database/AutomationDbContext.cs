/*
 * Sets up the local SQLite store for automation resources. It exposes one set per entity type and
 * applies per-entity configuration classes when the model is built. On first configuration it
 * resolves services from the Splat locator, which supplies an optional registry-sync interceptor
 * and a passphrase that goes into the connection string. The database file sits in a per-user
 * local application data folder, or in a fixed folder when TestMode is set. EF Core runs
 * OnConfiguring when the context is first used, so TestMode must be set before any query or save.
 */
using System.IO;
using Evmeto.RunbookStudio.Database.Configuration;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Splat;

namespace Evmeto.RunbookStudio.Database;

public class AutomationDbContext : DbContext
{
    public AutomationDbContext()
    {
    }

    public DbSet<AutomationAccount> Accounts { get; set; }

    public DbSet<AutomationJobSchedule> AutomationJobSchedules { get; set; }

    public DbSet<AutomationCertificate> Certificates { get; set; }

    public DbSet<AutomationConnection> Connections { get; set; }

    public DbSet<AutomationConnectionType> ConnectionTypes { get; set; }

    public DbSet<AutomationCredential> Credentials { get; set; }

    public DbSet<HybridWorker> HybridWorkers { get; set; }

    public DbSet<AutomationJobSchedule> JobSchedules { get; set; }

    public DbSet<AutomationRunbook> Runbooks { get; set; }

    public DbSet<AutomationRunbookDraft> RunbookDrafts { get; set; }

    public DbSet<AutomationRunbookContent> RunbookContents { get; set; }

    public DbSet<AutomationSchedule> Schedules { get; set; }

    public DbSet<Subscription> Subscriptions { get; set; }

    public bool TestMode { get; set; } = false;

    public DbSet<AutomationVariable> Variables { get; set; }

    public DbSet<AutomationWebhook> Webhooks { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
    {
        // Splat returns null when no registry is registered, so the interceptor is attached only
        // when one exists.
        IAzureResourceRegistry azureResourceRegistry = Locator.Current.GetService<IAzureResourceRegistry>();

        if (azureResourceRegistry is not null)
        {
            RegistrySyncInterceptor interceptor = new(azureResourceRegistry);
            options.AddInterceptors(interceptor);
        }

        string dbPath = GetLocation();
        // The folder has to exist before SQLite can open or create the file, and its path is also
        // handed to the passphrase provider. CreateDirectory does nothing if the folder already
        // exists.
        Directory.CreateDirectory(dbPath);

        string dbFile = Path.Combine(dbPath, "Automation.db");
        string passphrase = Locator.Current.GetService<DatabaseEncryptionKeyProvider>().GetOrCreatePassphrase(dbPath);

        // The passphrase goes into the connection string's Password setting.
        options.UseSqlite($"Data Source={dbFile};Password={passphrase}");
    }

    /// <summary>
    /// Entity mappings such as keys and relations come from these configuration classes, not from
    /// the DbSet properties.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        _ = modelBuilder.ApplyConfiguration(new SubscriptionConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationAccountConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationCertificateConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationConnectionConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationCredentialConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationJobScheduleConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationConnectionTypeConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationConnectionFieldDefinitionConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationRunbookConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationRunbookContentConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationRunbookDraftConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationScheduleConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationVariableConfiguration());
        _ = modelBuilder.ApplyConfiguration(new AutomationWebhookConfiguration());
        _ = modelBuilder.ApplyConfiguration(new HybridWorkerGroupConfiguration());
    }

    /// <summary>
    /// Gives the folder only. The file name is appended in OnConfiguring.
    /// </summary>
    private string GetLocation()
    {
        if (TestMode)
        {
            return Path.Combine(@"C:\Trusted");
        }

        string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        return Path.Combine(basePath, "Evmeto", "Runbook Studio", "Data");
    }
}
