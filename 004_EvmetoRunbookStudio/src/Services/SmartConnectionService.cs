/*
 * Keeps an in-memory reactive cache of smart connections in step with the database and exposes two
 * views of it: all connections, and those of the active tenant. Each write goes to a fresh
 * database context first and reaches the cache only after the save succeeds. Import reads
 * connections from a file with a password, maps each one to a known tenant, applies the chosen
 * duplicate rule, saves, and then reloads the whole cache from the database. Export writes out
 * cached items. When tenants are removed, connections whose tenant ID matches no remaining tenant
 * are purged from both the database and the cache.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Text.RegularExpressions;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services
{
    /// <inheritdoc />
    public sealed class SmartConnectionService : ISmartConnectionService, IDisposable
    {
        private readonly IDbContextFactory<MainDbContext> _dbContextFactory;
        /// <summary>
        /// Keyed by Id, so AddOrUpdate with an Id already in the cache replaces that entry instead
        /// of adding a second one.
        /// </summary>
        private readonly SourceCache<SmartConnection, int> _cache = new(x => x.Id);
        private readonly CompositeDisposable _cleanUp;
        private readonly IFileService _fileService;
        private readonly IModulesService _modules;
        private readonly ITenantService _tenantService;
        
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public SmartConnectionService(
            IFileService fileService,
            IModulesService modules,
            ITenantService tenantService,
            IDbContextFactory<MainDbContext> dbContextFactory)
        {
            _dbContextFactory = EnsureThat.Ensure.Any.IsNotNull(dbContextFactory);
            _modules = EnsureThat.Ensure.Any.IsNotNull(modules, nameof(modules));
            _fileService = EnsureThat.Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _tenantService = EnsureThat.Ensure.Any.IsNotNull(tenantService, nameof(tenantService));

            // Emits a new predicate each time ActiveTenant changes, so TenantConnections
            // re-filters itself without a manual refresh.
            var tenantFilter = tenantService.WhenAnyValue(x => x.ActiveTenant).Select(GetTenantConnectionFilter);
            // Publish shares one subscription to the cache between both derived caches. Nothing
            // flows until sharedConnections.Connect() is called in the constructor's last
            // statement.
            var sharedConnections = _cache.Connect().Publish();
            AllConnections = sharedConnections.AsObservableCache();
            TenantConnections = sharedConnections.Filter(tenantFilter).AsObservableCache();

            // Only removals are watched, because adding a tenant cannot leave connections without
            // a tenant.
            var tenantsRemoved = _tenantService.Connect()
                .WhereReasonsAre(ChangeReason.Remove)
                .Subscribe(_ => OnTenantsRemoved());

            // Disposing _cleanUp tears down the source cache, the tenant subscription, the
            // published connection and both derived caches together.
            _cleanUp = new CompositeDisposable(_cache, tenantsRemoved, sharedConnections.Connect(), TenantConnections, AllConnections);
        }

        #region Public Properties

        public IObservableCache<SmartConnection, int> AllConnections { get; }
        public IObservableCache<SmartConnection, int> TenantConnections { get; }
        
        #endregion

        #region Public Methods
        
        /// <inheritdoc />
        public void AddOrUpdate(SmartConnection connection)
        {
            EnsureArg.IsNotNull(connection);

            using var context = _dbContextFactory.CreateDbContext();
            // Update marks the entity as modified, or as added when its generated key is unset, so
            // one call handles both insert and edit.
            context.SmartConnections.Update(connection);
            context.SaveChanges();
            // The cache is updated only after SaveChanges returns. If saving throws, the cache
            // keeps its previous state.
            _cache.AddOrUpdate(connection);
        }

        /// <inheritdoc />
        public void ExportConnections(
            Tenant tenant,
            string filePath,
            SecureString password)
        {
            EnsureThat.Ensure.Any.IsNotNull(tenant);
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);
            EnsureThat.Ensure.Any.IsNotNull(password);

            try
            {
                // Filters the cached items rather than the database, so only connections currently
                // in the cache are exported.
                var connections = _cache.Items.Where(c => c.TenantId == tenant.TenantId);
                ExportConnections(connections, filePath, password);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the serializer, surfaces as a
                // RunbookStudioException that carries the original message.
                throw new RunbookStudioException("Failed to export smart connections. " + ex.Message);
            }
        }

        public void ExportConnections(
            string filePath,
            SecureString password)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filePath);
            EnsureThat.Ensure.Any.IsNotNull(password);

            try
            {
                ExportConnections(_cache.Items, filePath, password);
            }
            catch (Exception ex)
            {
                throw new RunbookStudioException("Failed to export smart connections. " + ex.Message);
            }
        }

        /// <inheritdoc />
        public SmartConnection GetActiveTenantSmartConnection(string nameOrId)
        {
            return TryGetActiveTenantSmartConnection(nameOrId, out var result) ? result : null;
        }

        /// <inheritdoc />
        public SmartConnectionType GetConnectionType(string name)
        {
            return _modules.GetSmartConnectionType(name);
        }

        /// <inheritdoc />
        public IEnumerable<SmartConnectionType> ListConnectionTypes()
        {
            return _modules.ListSmartConnectionTypes();
        }

        public async Task RefreshAsync()
        {
            // With no tenants the cache is left untouched and keeps whatever it already held.
            if (_tenantService.TenantCount == 0)
            {
                return;
            }

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var connections = await dbContext.SmartConnections.ToListAsync();
            // Clearing and refilling inside one Edit publishes a single change set, so subscribers
            // never observe an empty cache in between.
            _cache.Edit(updater =>
            {
                updater.Clear();
                // This adds through the updater, inside the same Edit that has already cleared it.
                updater.AddOrUpdate(connections);
            });
        }

        /// <inheritdoc />
        public void Remove(SmartConnection connection)
        {
            EnsureArg.IsNotNull(connection);

            using var context = _dbContextFactory.CreateDbContext();
            context.SmartConnections.Remove(connection);
            context.SaveChanges();
            _cache.Remove(connection);
        }

        /// <inheritdoc />
        public bool TryGetActiveTenantSmartConnection(string name, out SmartConnection result)
        {
            EnsureArg.IsNotNullOrEmpty(name);

            // With no active tenant, tenantName is null. CompareOrdinal(null, null) is 0, so only
            // connections whose TenantName is also null match.
            var tenantName = _tenantService.ActiveTenant?.Name;
            result = _cache.Items.FirstOrDefault(c => name.EqualsOrdinal(c.Name) && string.CompareOrdinal(tenantName, c.TenantName) == 0);

            return result != null;
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        public async Task ImportConnectionsAsync(string filePath, SecureString password, DuplicateHandling duplicateHandling)
        {
            // ToList reads the whole file before any database work starts, so a read failure stops
            // the import before anything is changed.
            var connections = LoadConnectionsFromFile(filePath, password).ToList();
            await ImportConnectionsAsync(connections, duplicateHandling);
        }

        private async Task ImportConnectionsAsync(IEnumerable<SmartConnection> connections, DuplicateHandling duplicateHandling)
        {
            await using var context = await _dbContextFactory.CreateDbContextAsync();
            // One timestamp is used for the whole batch, so every imported connection gets
            // identical creation and modification times.
            var timestamp = DateTimeOffset.UtcNow;

            // Rewrite the tenant names to the current names, based on the tenant ID
            foreach (var connection in connections)
            {
                // A connection that carries a TenantId goes to the first tenant with that
                // directory ID. One without a TenantId goes to the active tenant. If neither
                // resolves, the connection is not imported.
                var tenant = connection.TenantId.HasValue ? _tenantService.FindByDirectoryId(connection.TenantId.Value).FirstOrDefault() : _tenantService.ActiveTenant;
                if (tenant == null)
                {
                    continue;
                }

                connection.TenantName = tenant.Name;
                connection.TenantId = tenant.TenantId;
                connection.CreationTime = timestamp;
                connection.LastModifiedTime = timestamp;

                // Runs after the tenant rewrite. Connections whose type has no module are skipped,
                // with a logged warning.
                if (!CheckForModule(connection.ConnectionType))
                {
                    continue;
                }

                // A duplicate is a cached connection with the same name and the same, now
                // rewritten, tenant name.
                if (TryGetSmartConnection(connection.Name, connection.TenantName, out var existing))
                {
                    switch (duplicateHandling)
                    {
                        case DuplicateHandling.Skip:
                            continue;
                        case DuplicateHandling.Overwrite:
                            // The existing row's delete and the new insert are committed by the
                            // same SaveChangesAsync call.
                            context.SmartConnections.Remove(existing);
                            break;
                        case DuplicateHandling.NewName:
                            // For example, importing 'Sql' when 'Sql' already exists for that
                            // tenant adds it as 'Sql (1)'.
                            connection.Name = GetUniqueName(connection.Name, connection.TenantName);
                            break;
                    }
                }

                context.SmartConnections.Add(connection);
            }

            await context.SaveChangesAsync();
            var updatedConnections = await context.SmartConnections.ToListAsync();

            // Reloads every row from the database instead of merging, so the cache also reflects
            // overwritten rows.
            _cache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(updatedConnections);
            });
        }

        /// <inheritdoc />
        public bool TryGetSmartConnection(string name, string tenantName, out SmartConnection result)
        {
            EnsureArg.IsNotNullOrEmpty(name);

            // A null or empty tenantName matches by name alone across all tenants and returns the
            // first hit.
            result = string.IsNullOrEmpty(tenantName)
                    ? _cache.Items.FirstOrDefault(c => name.EqualsOrdinal(c.Name))
                    : _cache.Items.FirstOrDefault(c => name.EqualsOrdinal(c.Name) && string.CompareOrdinal(tenantName, c.TenantName) == 0);

            return result != null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks if the module exists, this is to prevent database errors when adding a new smartconnection
        /// </summary>
        private bool CheckForModule(string moduleName)
        {
            // if the module does not exist dont add the new connection
            if (!_modules.LookupModule(moduleName).HasValue)
            {
                var error = $"Cannot import the connection {moduleName} because the module {moduleName} does not exist.";
                Logger.Warn(error);
                return false;
            }

            return true;
        }

        private void ExportConnections(
            IEnumerable<SmartConnection> connections,
            string filePath,
            SecureString password)
        {
            var serializer = new SmartConnectionSerializer();
            // Writing the file and using the password are left to SmartConnectionSerializer.
            serializer.Export(filePath, password, connections);
        }

        private static Func<SmartConnection, bool> GetTenantConnectionFilter(Tenant tenant)
        {
            // Compares nullable IDs. A null tenant gives null, which equals only connections whose
            // TenantId is also null.
            return c => tenant?.TenantId == c.TenantId;
        }

        private string GetUniqueName(string connectionName, string tenantName)
        {
            // If the connection name already has a numeric suffix, extract the base name and the number so that we can increment it
            var counter = 0;
            // Splits off a trailing ' (n)'. For 'Sql (2)', the base is 'Sql' and counter becomes
            // 3. The loop below still tries the bare 'Sql' first, and if 'Sql' is taken the next
            // try is 'Sql (4)'.
            var match = Regex.Match(connectionName, @"(.*?)\s\((\d+)\)$", RegexOptions.CultureInvariant);
            if (match != null && match.Success)
            {
                var groups = match.Groups;
                if (groups != null && groups.Count == 3)
                {
                    connectionName = match.Groups[1].Value;
                    counter = int.Parse(match.Groups[2].Value) + 1;
                }
            }

            var proposedName = connectionName;
            // Each pass checks the cache for this tenant name, so the loop stops at the first free
            // name.
            while (TryGetSmartConnection(proposedName, tenantName, out _))
            {
                counter++;
                proposedName = $"{connectionName} ({counter})";
            }

            return proposedName;
        }

        private IEnumerable<SmartConnection> LoadConnectionsFromFile(string filePath, SecureString password)
        {
            var serializer = new SmartConnectionSerializer();
            return serializer.Import(filePath, password);
        }

        private void OnTenantsRemoved()
        {
            _cache.Edit(updater =>
            {
                // SaveChanges runs inside the Edit callback, so subscribers see the cache removals
                // only after the deletes are saved.
                using var context = _dbContextFactory.CreateDbContext();

                // Groups what is in the cache, not the database, so only cached connections are
                // considered for removal.
                var smartConnectionsGroupedByTenant = AllConnections.Items.GroupBy(x => x.TenantId);
                foreach (var smartConnectionGroup in smartConnectionsGroupedByTenant)
                {
                    var tenantId = smartConnectionGroup.Key;
                    // Connections without a tenant ID belong to no tenant and are always kept.
                    if (tenantId == null)
                    {
                        continue;
                    }

                    // Only remove a cached tenant if the same ID is not listed as one of the active tenants
                    var tenantExists = _tenantService.FindByDirectoryId(tenantId.Value).Any();
                    if (!tenantExists)
                    {
                        foreach (var smartConnection in smartConnectionGroup)
                        {
                            context.SmartConnections.Remove(smartConnection);
                            updater.Remove(smartConnectionGroup);
                        }
                    }
                }

                context.SaveChanges();
            });
        }

        #endregion
    }
}
