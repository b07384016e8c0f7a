/*
 * Declares a disposable registry of PowerShell modules, split into two observable caches keyed by
 * string, with module lookup, listing with an optional filter, discovery info, smart connection
 * types and an asynchronous refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IModulesService : IDisposable
    {
        IObservableCache<PowerShellModule, string> DumbModules { get; }
        IObservableCache<PowerShellModule, string> SmartModules { get; }

        SmartConnectionType GetSmartConnectionType(string name);

        IEnumerable<DiscoveryInfo> ListDiscoveryInfo();

        /// <summary>
        /// The predicate defaults to null, so callers may list without a filter.
        /// </summary>
        IEnumerable<PowerShellModule> ListModules(Func<PowerShellModule, bool> predicate = null);

        IEnumerable<SmartConnectionType> ListSmartConnectionTypes();

        /// <summary>
        /// Returns an Optional that is empty when no module comes back for the name.
        /// </summary>
        Optional<PowerShellModule> LookupModule(string name);

        Task RefreshAsync();

        /// <summary>
        /// The Try forms report success through their bool return and set the out parameter to the
        /// connection type.
        /// </summary>
        bool TryGetAzureConnectionType(string moduleName, out SmartConnectionType result);

        bool TryGetSmartConnectionType(string name, out SmartConnectionType result);
    }
}
