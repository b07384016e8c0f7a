/*
 * Keeps one account's Automation variables in step between the local database and the Azure
 * Automation variable collection by filling in the hooks of AutomationEntityClient. Remote hooks
 * call Azure first and then copy the returned resource data onto a tracked entity. Local hooks
 * only change the DbContext's tracked state. None of these methods save changes, so an edit
 * reaches the database only when the base class or the caller saves.
 */
using Azure;
using Azure.Core;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

/// <inheritdoc cref="IAutomationVariableClient" />
public sealed class AutomationVariableClient : AutomationEntityClient<AutomationVariable, AutomationVariableData>
{
    private readonly AutomationVariableCollection _collection;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationVariableClient"/> class.
    /// </summary>
    /// <param name="collection">The Automation Variable resource collection.</param>
    /// <param name="dbContext">The database context.</param>
    /// <param name="account">The Automation Account.</param>
    public AutomationVariableClient(AutomationVariableCollection collection, AutomationDbContext dbContext, AutomationAccount account)
        : base(dbContext, account)
    {
        _collection = Ensure.Any.IsNotNull(collection);
    }

    /// <inheritdoc />
    protected override Task CreateLocalAsync(AutomationVariableData resourceData)
    {
        // This only stages the insert and does no I/O, so it returns a completed task.
        var newVariable = resourceData.CreateEntity(Account);
        DbContext.Variables.Add(newVariable);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task<AutomationVariable> CreateRemoteAsync(AutomationVariable entity)
    {
        var createContent = entity.GetCreateOrUpdateContent();
        // WaitUntil.Completed makes the call return after the service finishes, so Value holds the
        // variable as stored.
        var editResponse = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, entity.Name, createContent)
            .ConfigureAwait(false);

        var resource = editResponse.Value;

        if (entity.Id == 0)
        {
            // Not yet stored locally - add it to the DB
            resource.Data.UpdateEntity(entity, true);
            // Remote values are copied onto the entity before it is added, so the new row starts
            // with what Azure stored.
            DbContext.Variables.Add(entity);
            return entity;
        }

        var localEntity = await GetVariableAsync(entity.Id).ConfigureAwait(false);

        // Order matters here. The caller's values are copied onto the tracked entity first, and
        // then the returned resource data overwrites them, so fields set by Azure win over the
        // caller's.
        DbContext.Entry(localEntity).CurrentValues.SetValues(entity);

        resource.Data.UpdateEntity(localEntity, true);

        return localEntity;
    }

    /// <inheritdoc />
    protected override async Task DeleteRemoteAsync(AutomationVariable entity)
    {
        var variableResponse = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
        var resource = variableResponse.Value;

        // WaitUntil.Started returns once the service accepts the delete, so the variable may still
        // exist remotely when this completes. No local row is touched here.
        await resource.DeleteAsync(WaitUntil.Started).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override async Task<List<AutomationVariable>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Only the current account's variables are returned, so accounts sharing the database
        // don't see each other's rows.
        return await DbContext.Variables
            .Where(v => v.AccountId == Account.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override async Task<List<AutomationVariableData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        // Enumerating the pageable fetches every page, which loads all remote variables of the
        // collection into memory.
        return await _collection.GetAllAsync(cancellationToken)
            .Select(x => x.Data)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override async Task<AutomationVariableData> GetResourceDataAsync(string name)
    {
        var remoteResource = await _collection.GetAsync(name).ConfigureAwait(false);
        return remoteResource.Value.Data;
    }

    /// <inheritdoc />
    protected override async Task UpdateLocalAsync(int id, AutomationVariableData resourceData)
    {
        var entityToUpdate = await GetVariableAsync(id).ConfigureAwait(false);
        resourceData.UpdateEntity(entityToUpdate, false);
    }

    /// <inheritdoc />
    protected override async Task<AutomationVariable> UpdateRemoteAsync(AutomationVariable entity)
    {
        var patch = entity.GetPatchData();

        // The variable is looked up by name, so the entity's Name must match the remote variable.
        // A missing variable fails in GetAsync before any patch is sent.
        var remoteResponse = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
        var resource = remoteResponse.Value;

        var updateResponse = await resource.UpdateAsync(patch).ConfigureAwait(false);

        var entityToUpdate = await GetVariableAsync(entity.Id).ConfigureAwait(false);
        // This uses the same order as CreateRemoteAsync: the caller's values are applied first,
        // then the patched resource's data on top.
        DbContext.Entry(entityToUpdate).CurrentValues.SetValues(entity);

        updateResponse.Value.Data.UpdateEntity(entityToUpdate, true);

        return entityToUpdate;
    }

    private async Task<AutomationVariable> GetVariableAsync(int id)
    {
        // FindAsync returns an entity the context already tracks without querying, so earlier
        // edits in the same context are kept. An unknown id becomes a RunbookStudioException.
        var entity = await DbContext.Variables.FindAsync(id).ConfigureAwait(false);
        return entity ?? throw new RunbookStudioException($"Variable with ID {id} not found.");
    }
}
