/*
 * Keeps an in-memory cache of tenants, keyed by Name, in step with the main database, and tracks
 * which tenant is active. InitializeAsync fills the cache from all saved rows and picks an active
 * tenant. AddOrUpdate and Delete save to the database first and only then mirror the change into
 * the cache, so a failed save leaves the cache untouched. ImportAsync and ExportAsync move tenants
 * to and from indented JSON. Callers observe the cache through Connect, and TenantCount is derived
 * from it reactively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using EnsureThat;
using Evmeto.RunbookStudio.Data;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static Evmeto.RunbookStudio.Data.TenantMappingExtensions;
using static Evmeto.RunbookStudio.Shared.Extensions.JsonExtensions;

namespace Evmeto.RunbookStudio.Services;

public sealed partial class TenantService : ServiceBase, ITenantService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IDbContextFactory<MainDbContext> _mainContextFactory;
    private readonly IDbContextFactory<AutomationDbContext> _automationContextFactory;
    /// <summary>
    /// Backs TenantCount; it recomputes on every cache change set.
    /// </summary>
    private readonly ObservableAsPropertyHelper<int> _tenantCount;
    /// <summary>
    /// Holds at most one pending reselection subscription; assigning a new one disposes the
    /// previous one.
    /// </summary>
    private readonly SerialDisposable _tenantSelector = new();

    private readonly SourceCache<Tenant, string> _cache;
    private readonly CompositeDisposable _cleanup;
    private readonly IFileService _fileService;

    /// <summary>
    /// The ReactiveUI source generator turns this field into an ActiveTenant property that raises
    /// change notifications.
    /// </summary>
    [Reactive] private Tenant? _activeTenant;

    public TenantService(IFileService fileService,
                         IMessageService messageService,
                         IDbContextFactory<MainDbContext> mainContextFactory,
                         IDbContextFactory<AutomationDbContext> automationContextFactory)
        : base(messageService)
    {
        _fileService = Ensure.Any.IsNotNull(fileService);
        _mainContextFactory = Ensure.Any.IsNotNull(mainContextFactory);
        _automationContextFactory = Ensure.Any.IsNotNull(automationContextFactory);

        // Entries are keyed by Name, so two tenants with the same Name share one entry.
        _cache = new SourceCache<Tenant, string>(x => x.Name);

        _tenantCount = _cache.Connect()
                             .ForAggregation()
                             .Count()
                             .ToProperty(this, x => x.TenantCount);

        // Disposing this stops the cache, the count property and any pending reselection together.
        _cleanup = new CompositeDisposable(_cache, _tenantCount, _tenantSelector);
    }

    public Subscription? FindSubscription(string subscriptionId)
    {
        using var context = _automationContextFactory.CreateDbContext();

        // All subscriptions are loaded first and then matched case-insensitively in memory; the
        // result is null when none match.
        return context.Subscriptions
                      .ToList()
                      .FirstOrDefault(s => s.SubscriptionId.Equals(subscriptionId, StringComparison.OrdinalIgnoreCase));
    }

    public void AddOrUpdate(Tenant tenant)
    {
        try
        {
            EnsureArg.IsNotNull(tenant);

            Logger.Info($"Storing tenant {tenant}.");

            using var context = CreateDbContext();

            context.Tenants.Update(tenant);
            context.SaveChanges();

            // A renamed tenant still sits in the cache under its old name. For example, if tenant
            // Id 5 is renamed from "Dev" to "Test", "Dev" is collected here, and both edits land
            // in one change set.
            var staleKeys = _cache.KeyValues
                                  .Where(kv => kv.Value.Id == tenant.Id && kv.Key != tenant.Name)
                                  .Select(kv => kv.Key)
                                  .ToList();
            _cache.Edit(cache =>
                        {
                            cache.Remove(staleKeys);
                            cache.AddOrUpdate(tenant);
                        });

            // If this is the only cached tenant after the edit, it becomes active automatically.
            if (_cache.Count == 1)
            {
                ActiveTenant = tenant;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including the null check above, surfaces as RunbookStudioException
            // carrying the original message text.
            throw new RunbookStudioException("Failed to save tenant information. " + ex.Message);
        }
    }

    public int TenantCount => _tenantCount.Value;

    public IObservable<IChangeSet<Tenant, string>> Connect(Func<Tenant, bool>? predicate = null)
    {
        return _cache.Connect(predicate);
    }

    public void Delete(Tenant tenant)
    {
        try
        {
            EnsureArg.IsNotNull(tenant);

            Logger.Info($"Deleting tenant {tenant}.");

            using var context = CreateDbContext();
            context.Tenants.Remove(tenant);
            context.SaveChanges();

            // Removal from the cache is by the Name key.
            _cache.Remove(tenant);

            // The active tenant is compared by Id, not by reference, so a different instance of
            // the same row still clears the selection.
            if (ActiveTenant?.Id == tenant.Id)
            {
                ActiveTenant = null;
            }
        }
        catch (Exception ex)
        {
            throw new RunbookStudioException($"Failed to delete tenant {tenant}. {ex.Message}");
        }
    }

    public IEnumerable<Tenant> FindByDirectoryId(Guid id)
    {
        // TenantId is not the cache key, so several tenants can match; the sequence is evaluated
        // lazily.
        return _cache.Items.Where(x => x.TenantId == id);
    }

    public async Task InitializeAsync(string? tenantName)
    {
        await using var dbContext = await _mainContextFactory.CreateDbContextAsync();

        var tenants = await dbContext.Tenants.ToListAsync();

        _cache.AddOrUpdate(tenants);

        // Falls back to the first cached item, or null when the database has no tenants.
        var defaultSelection = _cache.Count == 0 ? null : _cache.Items.First();

        if (string.IsNullOrEmpty(tenantName))
        {
            ActiveTenant = defaultSelection;
        }
        else
        {
            var currentTenant = _cache.Lookup(tenantName);
            // An unknown name falls back to the default selection rather than leaving nothing
            // active.
            ActiveTenant = currentTenant.ValueOrDefault() ?? defaultSelection;
        }
    }

    public async Task ExportAsync(string filePath)
    {
        Ensure.Any.IsNotNull(filePath);

        var settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented
        };

        // Exports what is in the cache as DTOs, not what the database holds.
        var json = _cache.Items.Select(t => t.ToDto()).SerializeObject(settings);
        await File.WriteAllTextAsync(filePath, json);
    }

    public async Task ImportAsync(string filePath, bool overwrite)
    {
        Ensure.Any.IsNotNull(filePath);

        // Captured before the reload replaces every cached instance, so the selection can be
        // restored by name afterwards.
        var currentTenant = ActiveTenant;

        await using var dbContext = await _mainContextFactory.CreateDbContextAsync();

        var json = await File.ReadAllTextAsync(filePath);

        foreach (var dto in json.DeserializeObject<List<TenantDto>>()!)
        {
            var tenant = dto.ToModel();

            // Matching is by Name, the same key the cache uses, among the tenants already added
            // from this file first (the query sees only saved rows), then the saved ones.
            var existingTenant = dbContext.Tenants.Local.FirstOrDefault(t => t.Name == dto.Name)
                                 ?? await dbContext.Tenants.FirstOrDefaultAsync(t => t.Name == dto.Name);
            if (existingTenant is not null)
            {
                if (!overwrite)
                {
                    continue;
                }

                // With overwrite, the existing row is removed and the imported tenant is added as
                // a new entity; without it, the file's entry is skipped.
                dbContext.Tenants.Remove(existingTenant);
            }

            dbContext.Tenants.Add(tenant);
        }

        // All removals and additions from the file are saved in a single call.
        await dbContext.SaveChangesAsync();

        // Re-reads every row and replaces the whole cache in one edit, so subscribers see a single
        // change set.
        var tenants = await dbContext.Tenants.ToArrayAsync();

        _cache.Edit(cache =>
                    {
                        cache.Clear();
                        cache.AddOrUpdate(tenants);
                    });

        if (currentTenant is not null)
        {
            // The selection is restored by name against the reloaded instances; if that name is
            // gone, ActiveTenant keeps the old instance.
            SelectWhenLoaded(currentTenant.Name);
        }
    }

    public bool TryFindByName(string name, out Tenant result)
    {
        EnsureArg.IsNotNullOrEmpty(name);

        var lookup = _cache.Lookup(name);

        result = lookup.ValueOrDefault();
        // result is null when the lookup misses.
        return lookup.HasValue;
    }

    public Tenant FindByName(string name)
    {
        EnsureArg.IsNotNullOrEmpty(name);

        var lookup = _cache.Lookup(name);

        // Returns null when no tenant has that name.
        return lookup.ValueOrDefault();
    }

    public Tenant FirstOrDefault(Func<Tenant, bool> predicate)
    {
        return _cache.Items.FirstOrDefault(predicate);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanup?.Dispose();

        base.Dispose(disposing);
    }

    private MainDbContext CreateDbContext()
    {
        return _mainContextFactory.CreateDbContext();
    }

    private void SelectWhenLoaded(string name)
    {
        // Watch yields the entry for this key, and Take(1) sets ActiveTenant once, then completes.
        _tenantSelector.Disposable = _cache
                                     .Watch(name)
                                     .Take(1)
                                     .Subscribe(x => ActiveTenant = x.Current);
    }
}
