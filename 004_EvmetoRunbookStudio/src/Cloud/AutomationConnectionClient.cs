/*
 * Keeps Azure Automation connections for one account in step between the Azure Resource Manager
 * connection collection and the local EF Core database. Each create, update or delete override
 * calls Azure and then mirrors the returned connection data into the tracked entities of the
 * DbContext's Connections set. Nothing here calls SaveChanges, so the local changes stay pending
 * in the shared DbContext. Local lookups by ID go through GetConnectionAsync, which throws
 * RunbookStudioException when the row is missing.
 */
using Azure;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AutomationConnectionClient : AutomationEntityClient<AutomationConnection, AutomationConnectionData>
{
    private readonly AutomationConnectionCollection _collection;

    public AutomationConnectionClient(AutomationConnectionCollection collection, AutomationDbContext dbContext, AutomationAccount account) : base(dbContext, account)
    {
        _collection = Ensure.Any.IsNotNull(collection);
    }

    protected override async Task CreateLocalAsync(AutomationConnectionData resourceData)
    {
        // The entity is built from a fresh fetch by name, while the connection type is resolved
        // from the passed-in data's type name.
        var remote = await _collection.GetAsync(resourceData.Name);
        var local = remote.Value.Data.CreateEntity();
        local.AccountId = Account.Id;

        // Throws if this account has no stored connection type of that name, so the connection is
        // never added.
        var connectionType = GetConnectionType(resourceData.ConnectionTypeName);
        local.ConnectionTypeId = connectionType.Id;

        DbContext.Connections.Add(local);
    }

    protected override async Task<AutomationConnection> CreateRemoteAsync(AutomationConnection entity)
    {
        var content = entity.GetCreateOrUpdateContent();
        var response = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, entity.Name, content).ConfigureAwait(false);

        // An Id of 0 marks an entity with no stored row: the Azure response is applied to it
        // directly and it is added as new.
        if (entity.Id == 0)
        {
            response.Value.Data.UpdateEntity(entity, preserveVariableValues: true);

            DbContext.Connections.Add(entity);
            return entity;
        }

        // For an existing row, the tracked entity gets the caller's values first and the Azure
        // response second, so response fields override the caller's where UpdateEntity sets them.
        var local = await GetConnectionAsync(entity.Id).ConfigureAwait(false);

        DbContext.Entry(local).CurrentValues.SetValues(entity);
        response.Value.Data.UpdateEntity(local, preserveVariableValues: true);

        return local;
    }

    protected override async Task DeleteRemoteAsync(AutomationConnection entity)
    {
        var remote = await _collection.GetAsync(entity.Name).ConfigureAwait(false);

        // WaitUntil.Started returns once Azure accepts the delete, not when it finishes.
        await remote.Value.DeleteAsync(WaitUntil.Started)
                    .ConfigureAwait(false);
    }

    protected override async Task<List<AutomationConnection>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Filtering on AccountId keeps connections of other accounts out of the comparison.
        return await DbContext.Connections.Where(v => v.AccountId == Account.Id)
                              .ToListAsync(cancellationToken)
                              .ConfigureAwait(false);
    }

    protected override async Task<List<AutomationConnectionData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        // Enumerates every page of the collection and keeps only each resource's data.
        return await _collection.GetAllAsync(cancellationToken)
                                .Select(x => x.Data)
                                .ToListAsync(cancellationToken);
    }

    protected override async Task<AutomationConnectionData> GetResourceDataAsync(string name)
    {
        var resource = await _collection.GetAsync(name).ConfigureAwait(false);
        return resource.Value.Data;
    }

    protected override async Task UpdateLocalAsync(int id, AutomationConnectionData resourceData)
    {
        var remote = await _collection.GetAsync(resourceData.Name);
        var local = await GetConnectionAsync(id);

        // The passed-in data is replaced by the fresh fetch, and values are applied with
        // preserveVariableValues false, unlike the remote paths.
        resourceData = remote.Value.Data;
        resourceData.UpdateEntity(local, preserveVariableValues: false);
    }

    protected override async Task<AutomationConnection> UpdateRemoteAsync(AutomationConnection entity)
    {
        var patch = entity.GetPatch();

        var remoteAsResource = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
        var response = await remoteAsResource.Value.UpdateAsync(patch).ConfigureAwait(false);

        var local = await GetConnectionAsync(entity.Id).ConfigureAwait(false);

        DbContext.Entry(local).CurrentValues.SetValues(entity);
        response.Value.Data.UpdateEntity(local, preserveVariableValues: true);

        return local;
    }

    private async Task<AutomationConnection> GetConnectionAsync(int id)
    {
        // FindAsync checks entities already tracked by the context before querying the database.
        return await DbContext.Connections.FindAsync(id).ConfigureAwait(false)
            ?? throw new RunbookStudioException($"Connection     with ID {id} not found.");
    }

    private AutomationConnectionType GetConnectionType(string connectionTypeName)
    {
        // AsNoTracking suits this lookup since only the type's Id is read.
        return DbContext.ConnectionTypes
                        .AsNoTracking()
                        .FirstOrDefault(c => c.AccountId == Account.Id
                                          && c.Name == connectionTypeName)
            ?? throw new RunbookStudioException($"Could not find connection type with name '{connectionTypeName}' for account '{Account.Id}'.");
    }
}
