/*
 * Keeps the Azure Automation job schedules of one account in step with local database rows by
 * filling in the create, update, delete and list hooks of the AutomationEntityClient base. Remote
 * reads and writes go through the injected AutomationJobScheduleCollection, and local rows live in
 * DbContext.JobSchedules, linked to runbook and schedule rows by name. Entities are added or
 * changed on the DbContext, but no changes are saved here. A remote update is carried out as a
 * delete followed by a create under the same JobScheduleId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;

using EnsureThat;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;

using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// API client for Azure Automation Job Schedule representations.
/// </summary>
public sealed class AutomationJobScheduleClient : AutomationEntityClient<AutomationJobSchedule, AutomationJobScheduleData>
{
    /// <summary>
    /// Holds the account's job schedules in Azure; every remote call in this class goes through it.
    /// </summary>
    private readonly AutomationJobScheduleCollection _collection;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationJobScheduleClient"/> class.
    /// </summary>
    public AutomationJobScheduleClient(AutomationJobScheduleCollection collection, AutomationDbContext dbContext, AutomationAccount account)
        : base(dbContext, account)
    {
        // A null collection throws ArgumentNullException; the context and account go to the base
        // class.
        _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
    }

    /// <inheritdoc /> 
    protected override async Task CreateLocalAsync(AutomationJobScheduleData resourceData)
    {
        // The listed data is fetched again by JobScheduleId so the entity is built from the full
        // resource; a null ID throws InvalidOperationException at .Value.
        var response = await _collection.GetAsync(resourceData.JobScheduleId!.Value);
        var resource = response.Value;

        var entity = resource.Data.CreateEntity();
        entity.AccountId = Account.Id;
        entity.RunbookId = GetRunbookId(resource.Data.RunbookName);
        // GetScheduleId yields 0 when no schedule of that name exists in this account.
        entity.ScheduleId = GetScheduleId(resource.Data.ScheduleName);
        // Add only tracks the entity; the row is written once the context's changes are saved.
        DbContext.JobSchedules.Add(entity);
    }

    /// <inheritdoc /> 
    protected override async Task UpdateLocalAsync(int id, AutomationJobScheduleData resourceData)
    {
        // The local row is loaded first, so a missing ID fails before any remote call is made.
        var entity = await GetJobScheduleAsync(id).ConfigureAwait(false);

        var response = await _collection.GetAsync(resourceData.JobScheduleId!.Value);
        // The incoming data is replaced by the freshly fetched remote copy before the entity is
        // updated.
        resourceData = response.Value.Data;

        resourceData.UpdateEntity(entity);

        entity.RunbookId = GetRunbookId(resourceData.RunbookName);
        entity.ScheduleId = GetScheduleId(resourceData.ScheduleName);
    }

    private async Task<AutomationJobSchedule> GetJobScheduleAsync(int id)
    {
        // FindAsync looks at tracked entities before querying the database; a null result becomes
        // RunbookStudioException.
        return await DbContext.JobSchedules.FindAsync(id)
                   .ConfigureAwait(false)
               ?? throw new RunbookStudioException($"Job schedule with ID {id} not found.");
    }

    /// <inheritdoc /> 
    protected override async Task<AutomationJobSchedule> CreateRemoteAsync(AutomationJobSchedule entity)
    {
        var content = entity.GetCreateOrUpdateContent();

        var operation = await _collection.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, entity.JobScheduleId, content)
            .ConfigureAwait(false);
        var resource = operation.Value;

        // An Id of 0 means the entity has never been stored, so it takes Azure's values and is
        // added. Otherwise the tracked local copy is updated and returned instead of the instance
        // that was passed in.
        if (entity.Id == 0)
        {
            resource.Data.UpdateEntity(entity);
            DbContext.JobSchedules.Add(entity);

            return entity;
        }

        var localEntity = await GetJobScheduleAsync(entity.Id).ConfigureAwait(false);

        resource.Data.UpdateEntity(localEntity);

        return localEntity;
    }

    /// <inheritdoc /> 
    protected override async Task DeleteRemoteAsync(AutomationJobSchedule entity)
    {
        var response = await _collection
            .GetAsync(entity.JobScheduleId)
            .ConfigureAwait(false);

        var resource = response.Value;

        // WaitUntil.Started returns once Azure accepts the delete, without waiting for it to
        // finish; the local row is not touched here.
        await resource.DeleteAsync(global::Azure.WaitUntil.Started)
            .ConfigureAwait(false);
    }

    /// <inheritdoc /> 
    protected override async Task<List<AutomationJobSchedule>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Restricts the rows to this account, so schedules of other accounts never take part in
        // the comparison.
        return await DbContext.JobSchedules.Where(v => v.AccountId == Account.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc /> 
    protected override async Task<List<AutomationJobScheduleData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        // Pages are fetched lazily as the async sequence is read, and ToListAsync reads every
        // page.
        var enumerable = _collection.GetAllAsync(cancellationToken: cancellationToken)
            .Select(x => x.Data);

        return await enumerable.ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override async Task<AutomationJobSchedule> UpdateRemoteAsync(AutomationJobSchedule entity)
    {
        var content = entity.GetCreateOrUpdateContent();

        // A job schedule cannot be patched in Azure, so it is deleted and created again under the
        // same JobScheduleId.
        var existing = await _collection.GetAsync(entity.JobScheduleId).ConfigureAwait(false);
        // WaitUntil.Completed makes the delete finish before the create reuses the same ID. If the
        // create then throws, the job schedule stays deleted in Azure and the local row is left
        // unchanged.
        await existing.Value.DeleteAsync(global::Azure.WaitUntil.Completed).ConfigureAwait(false);

        var operation = await _collection.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, entity.JobScheduleId, content)
            .ConfigureAwait(false);

        var local = await GetJobScheduleAsync(entity.Id).ConfigureAwait(false);
        // SetValues copies the caller's property values onto the tracked row, and UpdateEntity
        // then overwrites the fields it sets with Azure's result. Running them in the other order
        // would let stale caller values overwrite Azure's.
        DbContext.Entry(local).CurrentValues.SetValues(entity);
        operation.Value.Data.UpdateEntity(local);

        return local;
    }

    private int GetScheduleId(string scheduleName)
    {
        // AsNoTracking is used because only the Id is read; a schedule with the same name in
        // another account is ignored.
        var schedule = DbContext.Schedules
            .AsNoTracking()
            .FirstOrDefault(s => s.Name == scheduleName && s.AccountId == Account.Id);

        return schedule?.Id ?? 0;
    }

    /// <inheritdoc /> 
    protected override async Task<AutomationJobScheduleData> GetResourceDataAsync(string name)
    {
        // A job schedule is named after its schedule locally, while Azure knows it only by its
        // JobScheduleId, so the remote list is searched by schedule name.
        var remote = await _collection.GetAllAsync()
            .Select(x => x.Data)
            .FirstOrDefaultAsync(d => d.ScheduleName == name)
            .ConfigureAwait(false);

        // All remote job schedules are paged through, and the first whose ScheduleName matches is
        // used; if none matches, RunbookStudioException is thrown.
        return remote ?? throw new RunbookStudioException($"Job schedule for schedule {name} not found.");
    }
}
