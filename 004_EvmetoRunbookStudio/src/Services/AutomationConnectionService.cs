using System.Collections.Immutable;
using System.Reactive.Concurrency;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Connection operations combine the local registry with module discovery and licence-key handling.
/// Each dependency is null-checked once when the service is constructed.
/// </summary>
public sealed class AutomationConnectionService(
    IDbContextFactory<AutomationDbContext> dbContextFactory,
    IAzureResourceRegistry registry,
    IAzureService azureService,
    IDiscoveryService discoveryService,
    ILicenseService licenseService)
    : AutomationEntityService<AutomationConnection>(dbContextFactory, azureService), IAutomationConnectionService {
    private readonly IDiscoveryService _discoveryService = Ensure.Any.IsNotNull(discoveryService);
    private readonly ILicenseService _licenseService = Ensure.Any.IsNotNull(licenseService);
    private readonly IAzureResourceRegistry _registry = Ensure.Any.IsNotNull(registry);

    /// <summary>
    /// Creates a new connection or updates an existing connection
    /// </summary>
    /// <param name="entity">The connection to create or update</param>
    /// <returns>Success or failure result with operation details</returns>
    public async Task<Result> CreateOrUpdateAsync(AutomationConnection entity) {
        try {
            await AzureService.CreateOrUpdateAsync(entity);

            return Result.Ok();
        }
        catch (Exception ex) {
            // A zero Id selects the "create" wording. The same Azure call runs either way.
            var verb = entity.Id == 0 ? "create" : "update";
            return Result.Fail($"Failed to {verb} connection '{entity.Name}': {ex.Message}");
        }
    }

    /// <summary>
    /// Checks whether a connection with the specified name already exists in the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="name">The connection name to check for existence</param>
    /// <returns>True if no connection with that name exists or it was deleted locally, false otherwise</returns>
    public bool IsConnectionNameUnique(AutomationAccount account, string name) {
        // Name lookup is exact and scoped to the account; a match marked DeletedOnPrem still
        // counts as free.
        var connection = FindByName(account, name);
        return connection == null ||
               connection.SyncStatus == SyncStatus.DeletedOnPrem;
    }

    /// <summary>
    /// Retrieves all connection types from the database for a specific account
    /// </summary>
    /// <param name="account">The automation account to retrieve connection types for</param>
    /// <returns>The list of <see cref="AutomationConnectionType"/> instances</returns>
    public IReadOnlyList<AutomationConnectionType> ListConnectionTypes(AutomationAccount account) {
        // The registry returns a list built at the time of the call, so later syncs do not change
        // it.
        return _registry.ToList<AutomationConnectionType>(ct => ct.AccountId == account.Id);
    }


    /// <summary>
    /// Finds a smart connection type by its connection name prefix
    /// </summary>
    /// <param name="connectionName">The connection name to search for</param>
    /// <returns>The matching <see cref="SmartConnectionType"/> or null if not found</returns>
    public SmartConnectionType? FindSmartConnectionType(string connectionName) {
        // The lookup goes through discovered modules rather than the account, so the result is the
        // same for every account.
        return _discoveryService.Modules.GetSmartConnectionType(connectionName);
    }

    /// <summary>
    /// Gets the license key for a specific connection type and account
    /// </summary>
    /// <param name="account">The automation account the key is for</param>
    /// <param name="connectionTypeName">The connection type to get the key for</param>
    /// <returns>The license key</returns>
    public string GetModuleLicenseKey(AutomationAccount account, string connectionTypeName) {
        // The arguments are passed in reverse order from this method's signature: connection type
        // first, then account.
        return _licenseService.GetModuleLicenseKey(connectionTypeName, account);
    }

    /// <summary>
    /// Checks if a PowerShell module is loaded and available in the discovery service
    /// </summary>
    /// <param name="moduleName">The module name to check</param>
    /// <returns>True if the module exists, false otherwise</returns>
    public bool IsSmartModuleLoaded(string moduleName) {
        // Only checks whether discovery knows the module; the module itself is discarded.
        return _discoveryService.TryGetModule(moduleName, out _);
    }

    /// <summary>
    /// Asynchronously updates all license keys for the specified automation account
    /// </summary>
    /// <param name="account">The automation account to update license keys for</param>
    /// <returns>A task representing the asynchronous operation</returns>
    public async Task<Result> UpdateLicenseKeysAsync(AutomationAccount account) {
        // Refreshes keys for the whole account through the licence service. That service's result
        // is returned unchanged.
        return await _licenseService.UpdateLicenseKeysAsync(account);
    }

    /// <summary>
    /// Asynchronously updates license keys for the given automation connection
    /// </summary>
    /// <param name="connection">The connection to update the license key for</param>
    /// <returns>Result indicating success or failure</returns>
    public async Task<Result> UpdateLicenseKeysAsync(AutomationConnection connection) {
        // This overload calls the same single-connection method as UpdateLicenseKeyAsync further
        // down.
        return await _licenseService.UpdateLicenseKeyAsync(connection);
    }

    /// <summary>
    /// Retrieves all connections from the database for a specific account
    /// </summary>
    /// <param name="account">The automation account to retrieve connections for</param>
    /// <returns>An observable sequence of <see cref="AutomationConnection"/> instances</returns>
    public IObservable<IChangeSet<AutomationConnection, string>> Connect(AutomationAccount account) {
        return _registry.Connect<AutomationConnection>(c => c.AccountId == account.Id);
    }

    /// <summary>
    /// Retrieves all connections from the database
    /// </summary>
    /// <returns>An observable sequence of <see cref="AutomationConnection"/> instances</returns>
    public IObservable<IChangeSet<AutomationConnection, string>> Connect(Func<AutomationConnection, bool>? predicate = null) {
        // A null filter becomes match-all, so every connection in the registry is emitted.
        predicate ??= _ => true;

        return _registry.Connect<AutomationConnection>(predicate);
    }

    /// <summary>
    /// Finds a specific connection by name for the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="connectionName">The connection name to find</param>
    /// <returns>The connection instance if found, null otherwise</returns>
    public AutomationConnection? FindByName(AutomationAccount account, string connectionName) {
        // Exact, case-sensitive match within one account; records marked DeletedOnPrem are
        // returned too.
        return _registry.FirstOrDefault<AutomationConnection>(c =>
            c.AccountId == account.Id &&
            c.Name == connectionName);
    }

    /// <summary>
    /// Find a specific connection type by name for the given account
    /// </summary>
    /// <param name="account">The account the connection type is for</param>
    /// <param name="name">The connection type name</param>
    /// <returns>The connection type instance if found, null otherwise</returns>
    public AutomationConnectionType? FindConnectionType(AutomationAccount account, string name) {
        // Connection types are matched per account, so the same name in another account is not
        // found.
        return _registry.FirstOrDefault<AutomationConnectionType>(ct =>
            ct.AccountId == account.Id &&
            ct.Name == name);
    }

    /// <summary>
    /// Asynchronously updates license keys for the given automation connection
    /// </summary>
    /// <param name="connection">The connection to update the license key for</param>
    /// <returns>Result indicating success or failure</returns>
    public async Task<Result> UpdateLicenseKeyAsync(AutomationConnection connection) {
        return await _licenseService.UpdateLicenseKeyAsync(connection);
    }
}
