/*
 * Groups the smart connection, favorites and modules services behind one interface and adds
 * command lookup, type information, smart activity design and a recently used activity list.
 * Commands are found by module name plus command name, in a synchronous form, an asynchronous form
 * and a Try form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IDiscoveryService
    {
        ISmartConnectionService Connections { get; }
        IFavoritesService Favorites { get; }
        IModulesService Modules { get; }

        /// <summary>
        /// Recently used activities as a DynamicData observable list, which subscribers can watch
        /// for changes.
        /// </summary>
        IObservableList<FavoriteActivity> RecentActivities { get; }

        /// <summary>
        /// Takes the name of the parameter that changed, so the design is worked out for that
        /// change.
        /// </summary>
        Task<SmartDesign> DesignSmartActivityAsync(SmartActivity activity, string changedParameter);
        /// <summary>
        /// Options default to null, so callers may finalize a smart activity without passing any.
        /// </summary>
        CommandActivity FinalizeSmartActivity(SmartActivity smartActivity, FinalizeOptions options = null);


        PowerShellCommand GetCommand(string moduleName, string commandName);

        Task<PowerShellCommand> GetCommandAsync(string moduleName, string commandName);

        BasicTypeInfo GetTypeInformation(string typeName);
        IEnumerable<string> ListUnsupportedModules(IGraphicalRunbook runbook);

        /// <summary>
        /// Try form reports success through its bool return and hands the command back through the
        /// out parameter.
        /// </summary>
        bool TryGetCommand(string moduleName, string commandName, out PowerShellCommand result);
        bool TryGetModule(string moduleName, out PowerShellModule result);

        void UpdateRecentlyUsed(Activity activity);
    }
}
