/*
 * Supplies the account-scoped operations that the SynchronizableEntityClient base uses to sync
 * connection types. Remote items come from listing the Azure collection, and local items are the
 * context's connection types whose AccountId matches this account. Create and update fetch the
 * resource again by name and map the returned data. They only add or change entities in the
 * DbContext and never call SaveChanges themselves.
 */
using Microsoft.EntityFrameworkCore;

using Azure.ResourceManager.Automation;

using EnsureThat;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Facilitate syncing connection types between the cloud resources and the entity
/// </summary>
public sealed class AutomationConnectionTypeClient : SynchronizableEntityClient<AutomationConnectionType, AutomationConnectionTypeData>
{
    private readonly AutomationConnectionTypeCollection _collection;
    public AutomationConnectionTypeClient(AutomationConnectionTypeCollection collection, AutomationDbContext dbContext, AutomationAccount account) : base(dbContext)
    {
        _collection = Ensure.Any.IsNotNull(collection);
        Account = Ensure.Any.IsNotNull(account);
    }

    public AutomationAccount Account { get; }

    protected override async Task CreateLocalAsync(AutomationConnectionTypeData resourceData)
    {
        // The entity is built from the freshly fetched resource rather than from resourceData.
        var resource = await _collection.GetAsync(resourceData.Name);
        var entity = AutomationConnectionTypeDataExtension.CreateEntity(resource.Value.Data);
        // Without this AccountId, GetLocalItemsAsync would not find the entity for this account.
        entity.AccountId = Account.Id;

        DbContext.ConnectionTypes.Add(entity);
    }

    protected override async Task<List<AutomationConnectionType>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        return await DbContext.ConnectionTypes.Where(v => v.AccountId == Account.Id).ToListAsync(cancellationToken);
    }

    protected override async Task<List<AutomationConnectionTypeData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        // Every page of the collection is read before the list is returned.
        return await _collection.GetAllAsync(cancellationToken).Select(x => x.Data).ToListAsync(cancellationToken);
    }

    protected override async Task UpdateLocalAsync(AutomationConnectionTypeData resourceData, AutomationConnectionType entity)
    {
        var resource = await _collection.GetAsync(resourceData.Name);
        // The entity is changed in place, so the context tracks the change and no Add call is
        // needed.
        resource.Value.Data.UpdateEntity(entity);
    }
}
