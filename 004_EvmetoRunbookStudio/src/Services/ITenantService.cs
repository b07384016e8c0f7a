using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Declares a disposable store of tenants with a settable active tenant, a count, change
    /// streaming with an optional filter, lookups by name, directory id and subscription id, and
    /// file import and export.
    /// </summary>
    public interface ITenantService : IDisposable
    {
        Tenant ActiveTenant { get; set; }

        int TenantCount { get; }

        void AddOrUpdate(Tenant tenant);
        IObservable<IChangeSet<Tenant, string>> Connect(Func<Tenant, bool> predicate=null);

        void Delete(Tenant tenant);

        /// <summary>
        /// Returns a sequence, so more than one tenant can be returned for a single directory id.
        /// </summary>
        IEnumerable<Tenant> FindByDirectoryId(Guid id);

        Tenant FindByName(string name);

        Subscription FindSubscription(string subscriptionId);

        /// <summary>
        /// Initialization is asynchronous and takes a tenant name.
        /// </summary>
        Task InitializeAsync(string tenantName);

        /// <summary>
        /// The overwrite flag is passed in by the caller and has no default.
        /// </summary>
        Task ImportAsync(string filePath, bool overwrite);

        Task ExportAsync(string filePath);

        bool TryFindByName(string name, out Tenant result);
    }
}
