/*
 * Declares a disposable store of smart connections, held in two observable caches keyed by int,
 * one for all connections and one for tenant connections. It adds, updates and removes
 * connections, looks them up by name for the active tenant or for a named tenant, exports them to
 * a SecureString-protected file, imports them with a chosen duplicate handling, and lists
 * connection types.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface ISmartConnectionService : IDisposable
    {
        IObservableCache<SmartConnection, int> AllConnections { get; }

        IObservableCache<SmartConnection, int> TenantConnections { get; }

        void AddOrUpdate(SmartConnection smartConnection);

        /// <summary>
        /// Exports without a tenant, while the overload below takes a Tenant.
        /// </summary>
        void ExportConnections(string filePath, SecureString password);

        void ExportConnections(Tenant tenant, string filePath, SecureString password);

        SmartConnection GetActiveTenantSmartConnection(string name);

        SmartConnectionType GetConnectionType(string name);

        /// <summary>
        /// The DuplicateHandling argument chooses how connections that already exist are treated
        /// during import.
        /// </summary>
        Task ImportConnectionsAsync(string filePath, SecureString password, DuplicateHandling duplicateHandling);

        IEnumerable<SmartConnectionType> ListConnectionTypes();

        Task RefreshAsync();

        void Remove(SmartConnection smartConnection);

        bool TryGetActiveTenantSmartConnection(string name, out SmartConnection result);

        /// <summary>
        /// Looks up by both connection name and tenant name, unlike the active-tenant lookups.
        /// </summary>
        bool TryGetSmartConnection(string name, string tenantName, out SmartConnection result);
    }
}
