using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Connection assets, connection types and module license keys for automation accounts.
    /// </summary>
    public interface IAutomationConnectionService 
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationConnection items
        /// </summary>
        IObservable<IChangeSet<AutomationConnection, string>> Connect(AutomationAccount account);
        
        /// <summary>
        /// Get an observable of AutomationConnection items
        /// </summary>
        IObservable<IChangeSet<AutomationConnection, string>> Connect(Func<AutomationConnection, bool>? predicate = null);

        /// <summary>
        /// Creates a new connection or updates an existing connection from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationConnection connection);

        /// <summary>
        /// Deletes a connection from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationConnection connection);
        
        /// <summary>
        /// Looks up the values of a connection. As this requires agent coms, 
        /// this is a background task and the result is returned asynchronously.
        /// </summary>
        Task<Result> DownloadAsync(AutomationConnection connection);
        /// <summary>
        /// Returns null when the account has no connection with this name.
        /// </summary>
        AutomationConnection? FindByName(AutomationAccount account, string connectionName);

        /// <summary>
        /// Gets the Automation connection type.
        /// </summary>
        AutomationConnectionType? FindConnectionType(AutomationAccount account, string name);

        /// <summary>
        /// Get the connection type for a connection name
        /// </summary>
        SmartConnectionType FindSmartConnectionType(string connectionName);

        /// <summary>
        /// Safe-gets the license key for the specified connection for the specified account
        /// </summary>
        string GetModuleLicenseKey(AutomationAccount account, string? connectionTypeName);

        /// <summary>
        /// Returns whether the specified connection name is unique to the automation account
        /// </summary>
        bool IsConnectionNameUnique(AutomationAccount account, string name);
        /// <summary>
        /// Reports whether the named module is loaded.
        /// </summary>
        bool IsSmartModuleLoaded(string moduleName);

        /// <summary>
        /// List all connection types in the specified account
        /// </summary>
        IReadOnlyList<AutomationConnectionType> ListConnectionTypes(AutomationAccount account);
        /// <summary>
        /// Overloads update every connection in an account or a single connection.
        /// </summary>
        Task<Result> UpdateLicenseKeysAsync(AutomationAccount account);
        Task<Result> UpdateLicenseKeysAsync(AutomationConnection connection);
    }
}
