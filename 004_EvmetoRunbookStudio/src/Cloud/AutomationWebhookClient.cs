/*
 * Keeps the local webhook rows of one Automation account in step with Azure by overriding the
 * create, read, update and delete hooks of a shared base client. Remote calls go through the
 * injected webhook collection. Local changes are only added to or modified in the DbContext, and
 * nothing in this class calls SaveChanges. Results from the cloud are copied back onto tracked
 * entities through the data extension UpdateEntity, which marks them synchronized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Azure;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;

using EnsureThat;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;

using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AutomationWebhookClient :
    AutomationEntityClient<AutomationWebhook, AutomationWebhookData>
{
    private readonly AutomationWebhookCollection _collection;

    public AutomationWebhookClient(
        AutomationWebhookCollection collection,
        AutomationDbContext dbContext,
        AutomationAccount account) :
        base(dbContext, account)
    {
        _collection = Ensure.Any.IsNotNull(collection);
    }

    /// <summary>
    /// Builds an entity from cloud data, attaches it to this client's account and resolves
    /// RunbookId from the runbook name through GetRunbookId.
    /// </summary>
    protected override Task CreateLocalAsync(AutomationWebhookData resourceData)
    {
        var localEntity = resourceData.CreateEntity();
        localEntity.AccountId = Account.Id;
        localEntity.RunbookId = GetRunbookId(resourceData.RunbookName);

        DbContext.Webhooks.Add(localEntity);
        return Task.CompletedTask;
    }

    protected override async Task<AutomationWebhook> CreateRemoteAsync(AutomationWebhook entity)
    {
        AutomationWebhookCreateOrUpdateContent content = entity.GetCreateOrUpdateContent();

        // WaitUntil.Completed makes the await last until Azure finishes the operation, so
        // operation.Value holds the final webhook data used below.
        ArmOperation<AutomationWebhookResource> operation = await _collection
            .CreateOrUpdateAsync(WaitUntil.Completed, entity.Name, content)
            .ConfigureAwait(false);

        // An Id of zero means the entity has never been stored, so it is filled from the created
        // resource and added as new. Otherwise the tracked row is loaded by Id and updated, and
        // that row rather than the argument is returned.
        if (entity.Id == 0)
        {
            operation.Value.Data.UpdateEntity(entity);
            DbContext.Webhooks.Add(entity);

            return entity;
        }

        AutomationWebhook localEntity = await GetWebhookAsync(entity.Id)
            .ConfigureAwait(false);

        operation.Value.Data.UpdateEntity(localEntity);

        return localEntity;
    }

    protected override async Task DeleteRemoteAsync(AutomationWebhook entity)
    {
        AutomationWebhookResource resource = await GetResourceAsync(entity.Name)
            .ConfigureAwait(false);

        // WaitUntil.Started returns once Azure accepts the delete request, without waiting for it
        // to finish. The local row is not touched here.
        await resource.DeleteAsync(WaitUntil.Started).ConfigureAwait(false);
    }

    protected override async Task<List<AutomationWebhook>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Only rows of this client's account are returned, so webhooks of other accounts in the
        // same database are left out.
        return await DbContext.Webhooks
            .Where(v => v.AccountId == Account.Id)
            .ToListAsync(cancellationToken);
    }

    protected override async Task<List<AutomationWebhookData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        return await _collection
            .GetAllAsync(cancellationToken: cancellationToken)
            .Select(x => x.Data)
            .ToListAsync(cancellationToken);
    }

    protected override async Task<AutomationWebhookData> GetResourceDataAsync(string name)
    {
        AutomationWebhookResource resource = await GetResourceAsync(name).ConfigureAwait(false);
        return resource.Data;
    }

    protected override async Task UpdateLocalAsync(int id, AutomationWebhookData resourceData)
    {
        AutomationWebhook entity = await GetWebhookAsync(id).ConfigureAwait(false);
        resourceData.UpdateEntity(entity);
    }

    protected override async Task<AutomationWebhook> UpdateRemoteAsync(AutomationWebhook entity)
    {
        // The patch is built from the incoming entity first. Both lookups below are started before
        // either is awaited, and a failure in either one fails the update.
        AutomationWebhookPatch patch = entity.GetPatch();

        (AutomationWebhookResource existing, AutomationWebhook entityToUpdate)
            = await (GetResourceAsync(entity.Name), GetWebhookAsync(entity.Id))
                .ConfigureAwait(false);

        global::Azure.Response<AutomationWebhookResource> updatedResource = await existing
            .UpdateAsync(patch)
            .ConfigureAwait(false);

        // SetValues copies the incoming entity's scalar values onto the tracked row. The updated
        // cloud data then overwrites the cloud-owned fields, so where both set a field the cloud
        // value wins.
        DbContext.Entry(entityToUpdate).CurrentValues.SetValues(entity);

        updatedResource.Value.Data.UpdateEntity(entityToUpdate);

        return entityToUpdate;
    }

    private async Task<AutomationWebhookResource> GetResourceAsync(string name)
    {
        return await _collection
            .GetAsync(name)
            .ConfigureAwait(false);
    }

    private async Task<AutomationWebhook> GetWebhookAsync(int id)
    {
        AutomationWebhook? entity = await DbContext.Webhooks
            .FindAsync(id)
            .ConfigureAwait(false);

        // A missing row throws RunbookStudioException instead of returning null, so callers always
        // receive a tracked entity.
        return entity ?? throw new RunbookStudioException($"Webhook with ID {id} not found.");
    }
}
