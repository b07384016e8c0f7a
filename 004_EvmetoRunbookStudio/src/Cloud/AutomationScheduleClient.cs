/*
 * Keeps Azure Automation schedules for one account in step between the Azure Resource Manager
 * schedule collection and the local Schedules table in the EF Core context. Local rows are built
 * or refreshed from service data through the mapping extensions, while remote creates and updates
 * send the entity, then copy the values the service returns back onto the tracked row. Changes are
 * only staged on the context; nothing here saves them.
 */
using Azure;
using Azure.Core;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AutomationScheduleClient : AutomationEntityClient<AutomationSchedule, AutomationScheduleData>
{
    private readonly AutomationScheduleCollection _collection;

    public AutomationScheduleClient(
        AutomationScheduleCollection collection,
        AutomationDbContext dbContext,
        AutomationAccount account)
        : base(dbContext, account)
    {
        // A null collection is rejected at construction, so later remote calls can't fail on a
        // null reference.
        _collection = EnsureThat.Ensure.Any.IsNotNull(collection);
    }

    protected override Task CreateLocalAsync(AutomationScheduleData resourceData)
    {
        AutomationSchedule entity = resourceData.CreateEntity();
        // The account id is stamped so that the account filter in GetLocalItemsAsync finds this
        // row.
        entity.AccountId = Account.Id;

        // Add only stages the row, so there is nothing to await and a completed task is returned.
        DbContext.Schedules.Add(entity);
        return Task.CompletedTask;
    }

    protected override async Task<AutomationSchedule> CreateRemoteAsync(AutomationSchedule entity)
    {
        AutomationScheduleCreateOrUpdateContent createOrUpdateContent = entity.GetCreateOrUpdateContent();

        // WaitUntil.Completed waits for the operation to finish, so operation.Value holds the
        // service's resource; the name is the key, so an existing schedule with that name is
        // overwritten.
        var operation = await _collection.CreateOrUpdateAsync(WaitUntil.Completed, entity.Name, createOrUpdateContent)
            .ConfigureAwait(false);

        AutomationScheduleResource resource = operation.Value;

        // If there's no local copy, add one...
        if (entity.Id == 0)
        {
            // An Id of 0 means the entity has no stored row yet; service values such as NextRunOn
            // are copied onto it before it is added, which also marks it Synchronized.
            resource.Data.UpdateEntity(entity);
            DbContext.Schedules.Add(entity);
            return entity;
        }

        // ...otherwise update it with the returned values
        AutomationSchedule local = await GetScheduleAsync(entity.Id).ConfigureAwait(false);
        // GetScheduleAsync throws if the id has no row, so a stale id fails after the remote write
        // has already happened.
        resource.Data.UpdateEntity(local);
        return local;
    }

    protected override async Task DeleteRemoteAsync(AutomationSchedule entity)
    {
        AutomationScheduleResource resource = await GetResourceAsync(entity.Name).ConfigureAwait(false);
        // WaitUntil.Started returns once the delete is accepted, not when it finishes, and no
        // local row is removed here.
        await resource.DeleteAsync(WaitUntil.Started).ConfigureAwait(false);
    }

    protected override async Task<List<AutomationSchedule>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Rows of other accounts in the same table are excluded by the account filter.
        return await DbContext.Schedules.Where(v => v.AccountId == Account.Id).ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    protected override async Task<List<AutomationScheduleData>> GetRemoteItemsAsync(
        CancellationToken cancellationToken)
    {
        // Every page of the collection is read before the list is returned.
        return await _collection.GetAllAsync(cancellationToken).Select(x => x.Data).ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    protected override async Task<AutomationScheduleData> GetResourceDataAsync(string name)
    {
        return (await _collection.GetAsync(name).ConfigureAwait(false)).Value.Data;
    }

    protected override async Task UpdateLocalAsync(int id, AutomationScheduleData resourceData)
    {
        (AutomationSchedule entity, AutomationScheduleData value) = await (GetScheduleAsync(id),
            GetResourceDataAsync(resourceData.Name)).ConfigureAwait(false);

        // Only the name of resourceData is used; the values copied come from a fresh read of the
        // service.
        value.UpdateEntity(entity);
    }

    protected override async Task<AutomationSchedule> UpdateRemoteAsync(AutomationSchedule entity)
    {
        AutomationSchedulePatch resourcePatch = entity.GetPatch();

        (AutomationSchedule local, AutomationScheduleResource resource) = await (
                GetScheduleAsync(entity.Id),
                GetResourceAsync(entity.Name))
            .ConfigureAwait(false);

        // The patch is applied to the resource read by name, and the response holds the service's
        // state after the update.
        AutomationScheduleResource updated = await resource.UpdateAsync(resourcePatch).ConfigureAwait(false);

        // Copy the values that have been set for update onto the tracked entity, then
        // immediately overwrite them with the values returned by the service
        DbContext.Entry(local).CurrentValues.SetValues(entity);
        updated.Data.UpdateEntity(local);

        return local;
    }

    private async Task<AutomationScheduleResource> GetResourceAsync(string name)
    {
        return (await _collection.GetAsync(name).ConfigureAwait(false)).Value;
    }

    private async Task<AutomationSchedule> GetScheduleAsync(int id)
    {
        // FindAsync returns an already tracked entity before querying the database; a missing id
        // becomes a RunbookStudioException.
        return await DbContext.Schedules.FindAsync(id).ConfigureAwait(false) ??
               throw new RunbookStudioException($"Schedule with ID {id} not found.");
    }
}
