using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Base for per-asset services. Delete, download and update go to the Azure service, while local
/// reads use short-lived contexts from the factory.
/// </summary>
public abstract class AutomationEntityService<TEntity> where TEntity : AutomationEntity {
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;

    protected AutomationEntityService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureService azureService) {
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);
        AzureService = Ensure.Any.IsNotNull(azureService);
    }

    /// <summary>
    /// Emits the connection state whenever it changes
    /// </summary>
    public IObservable<bool> ConnectionStateChanged => AzureService.IsConnectedObservable;

    /// <summary>
    /// Gets the AzureService instance used by this service
    /// </summary>
    protected IAzureService AzureService { get; }

    /// <summary>
    /// Deletes the specified automation entity both locally and from Azure Automation
    /// </summary>
    /// <param name="entity">The entity to delete</param>
    /// <returns>Success or failure result with operation details</returns>
    public async Task<Result> DeleteAsync(TEntity entity) {
        // The Azure service's result is passed through unchanged. This class does nothing more on
        // success or failure.
        return await AzureService.DeleteAsync(entity);
    }

    /// <summary>
    /// Downloads the specified automation entity from Azure Automation
    /// </summary>
    /// <param name="entity">The entity to download</param>
    /// <returns>Success or failure result with operation details</returns>
    public async Task<Result> DownloadAsync(TEntity entity) {
        return await AzureService.DownloadAsync(entity);
    }

    /// <summary>
    /// Finds an automation runbook by its name within the specified account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="runbookName">The name of the runbook to find</param>
    /// <returns>The matching <see cref="AutomationRunbook"/> or null if not found</returns>
    public AutomationRunbook? FindRunbookByName(AutomationAccount account, string runbookName) {
        // A new context is created and disposed for each call, so the returned runbook is detached
        // and its changes are not tracked.
        using var dbContext = CreateDbContext();
        // Queries the database rather than the registry, so it reflects only what has been saved.
        // The name match follows the database provider's comparison rules.
        return dbContext.Runbooks.FirstOrDefault(rb => rb.AccountId == account.Id && rb.Name == runbookName);
    }

    /// <summary>
    /// Updates the specified automation entity in Azure Automation if it exists both locally and remotely
    /// </summary>
    /// <param name="entity">The entity to update</param>
    /// <param name="values">Object containing properties to update; non-null properties are modified, nulls are ignored</param>
    /// <returns>Success or failure result with operation details</returns>
    public async Task<Result> UpdateAsync(TEntity entity, object values) {
        // Only the resource id is passed along; no other property of the entity takes part in the
        // update.
        return await AzureService.UpdateAsync(entity.ResourceId, values);
    }

    /// <summary>
    /// Creates a database context scoped for the current operation
    /// </summary>
    protected AutomationDbContext CreateDbContext() {
        // The caller owns the returned context and must dispose it.
        return _dbContextFactory.CreateDbContext();
    }

    /// <summary>
    /// Creates a database context scoped for the current operation
    /// </summary>
    protected async Task<AutomationDbContext> CreateDbContextAsync() {
        // No cancellation token is passed to the factory, so creating the context cannot be
        // cancelled.
        return await _dbContextFactory.CreateDbContextAsync();
    }
}
