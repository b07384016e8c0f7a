/*
 * Keeps the runbooks of one Azure Automation account in step with rows in a local EF Core
 * database. Each operation calls the Azure runbook collection first, then copies the returned
 * resource data onto the tracked local entity and saves through the shared DbContext.
 * SynchronizeAsync runs a full pass: it loads the account's local runbooks keyed by resource ID,
 * walks the remote list, reconciles each matched runbook or imports an unmatched one, and finally
 * deletes local rows that no remote runbook matched. Per-item failures are merged into a
 * FluentResults result so the pass continues, while Delete, Publish, Refresh and UploadDraft
 * rethrow failures as AzureIntegrationException.
 */
using Evmeto.Management.Common.Extensions;
using Azure.ResourceManager.Automation;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Azure.ResourceManager.Automation.Models;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AutomationRunbookClient : IAutomationEntityClient
{
    /// <summary>
    /// Remote runbooks are looked up in this collection by name, while local rows are looked up by
    /// their database Id.
    /// </summary>
    private readonly AutomationRunbookCollection collection;
    /// <summary>
    /// Every method shares this context, so rows loaded by GetRunbookAsync stay tracked and
    /// SaveChangesAsync persists whatever UpdateEntity copied onto them.
    /// </summary>
    private readonly AutomationDbContext dbContext;

    public AutomationRunbookClient(AutomationRunbookCollection collection, AutomationDbContext dbContext, AutomationAccount account)
    {
        this.collection = collection;
        this.dbContext = dbContext;
        // The account is required: its Id limits which local rows SynchronizeAsync considers, and
        // imported runbooks are created under it.
        Account = EnsureThat.Ensure.Any.IsNotNull(account, nameof(account));
    }

    public AutomationAccount Account { get; }

    /// <summary>
    /// The interface methods check the runtime type before the cast, so an entity that is not an
    /// AutomationRunbook is rejected by Ensure rather than by the cast.
    /// </summary>
    async Task<AutomationEntity> IAutomationEntityClient.CreateAsync(AutomationEntity entity)
    {
        EnsureThat.Ensure.Type.IsOfType(entity, typeof(AutomationRunbook));
        return await CreateAsync((AutomationRunbook)entity).ConfigureAwait(false);
    }

    async Task IAutomationEntityClient.DeleteAsync(AutomationEntity entity)
    {
        EnsureThat.Ensure.Type.IsOfType(entity, typeof(AutomationRunbook));
        await DeleteAsync((AutomationRunbook)entity).ConfigureAwait(false);
    }

    async Task<AutomationEntity> IAutomationEntityClient.UpdateAsync(AutomationEntity entity)
    {
        EnsureThat.Ensure.Type.IsOfType(entity, typeof(AutomationRunbook));
        return await UpdateAsync((AutomationRunbook)entity).ConfigureAwait(false);
    }

    async Task IAutomationEntityClient.RefreshAsync(AutomationEntity entity)
    {
        EnsureThat.Ensure.Type.IsOfType(entity, typeof(AutomationRunbook));
        // Only the Id is passed on, so the runbook is reloaded from the database and the passed
        // instance is not modified.
        await RefreshAsync(entity.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// The remote delete comes first; if the local row is then missing, the remote delete has
    /// already been started and the error surfaces as AzureIntegrationException.
    /// </summary>
    public async Task DeleteAsync(AutomationRunbook entity)
    {
        try
        {
            var response = await collection.GetAsync(entity.Name).ConfigureAwait(false);
            // WaitUntil.Started returns once Azure has accepted the delete, without waiting for it
            // to finish.
            await response.Value.DeleteAsync(global::Azure.WaitUntil.Started).ConfigureAwait(false);

            var local = await GetRunbookAsync(entity.Id).ConfigureAwait(false);
            dbContext.Remove(local);
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new AzureIntegrationException($"Failed to delete Azure resource {entity.ResourceId}. {ex.Message}");
        }
    }

    public async Task PublishAsync(AutomationRunbook entity)
    {
        EnsureThat.Ensure.That(entity).IsNotNull();

        try
        {
            var response = await collection.GetAsync(entity.Name).ConfigureAwait(false);
            await response.Value.PublishAsync(global::Azure.WaitUntil.Completed).ConfigureAwait(false);

            // The runbook is fetched again after publishing so that the data copied to the local
            // row reflects the published state rather than the earlier response.
            response = await collection.GetAsync(entity.Name).ConfigureAwait(false);
            var localEntity = await GetRunbookAsync(entity.Id).ConfigureAwait(false);
            response.Value.Data.UpdateEntity(localEntity);

            // GetRunbookAsync does not include Content, so it is loaded explicitly; otherwise the
            // null check below would create a second content row for a runbook that already has
            // one.
            await dbContext.Entry(localEntity).Reference(rb => rb.Content).LoadAsync().ConfigureAwait(false);
            var content = await response.Value.GetContentAsync().ConfigureAwait(false);

            if (localEntity.Content == null)
            {
                localEntity.Content = new AutomationRunbookContent { Runbook = localEntity, Content = content.Value };
            }
            else
            {
                localEntity.Content.Content = content.Value;
            }

            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new AzureIntegrationException(ex.Message, ex);
        }
    }

    public async Task RefreshAsync(int id)
    {
        // The lookup sits outside the try, so an unknown Id surfaces as RunbookStudioException
        // instead of being wrapped.
        var local = await GetRunbookAsync(id).ConfigureAwait(false);

        try
        {
            var response = await collection.GetAsync(local.Name).ConfigureAwait(false);
            await SynchronizeRemoteChangesAsync(local, response).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new AzureIntegrationException($"Failed to download Azure resource {local.ResourceId}. {ex.Message}");
        }
    }

    public async Task<FluentResults.Result> SynchronizeAsync(CancellationToken cancellationToken = default)
    {
        var result = FluentResults.Result.Ok();

        try
        {
            // Keys are ResourceId values; two local rows with the same ResourceId make
            // ToDictionaryAsync throw, which ends the pass through the catch below.
            var localItems = await GetLocalItemsAsync(cancellationToken);

            await foreach (var item in collection.GetAllAsync(cancellationToken).ConfigureAwait(false))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // Returning here also skips RemoveFromDatabaseAsync, which would otherwise
                    // delete local rows that simply had not been visited yet.
                    result.WithError("Synchronization was canceled.");
                    return result;
                }

                // A remote runbook matches when its Id string equals a row's ResourceId. Matched
                // entries leave the dictionary, so after the loop only local rows with no remote
                // counterpart remain.
                if (localItems.TryRemove(item.Id.ToString(), out var entity))
                {
                    var synchronizeResult = await SynchronizeAsync(entity, item);
                    result = FluentResults.Result.Merge(result, synchronizeResult);
                }
                else
                {
                    var addLocalResult = await AddLocalAsync(item);
                    result = FluentResults.Result.Merge(result, addLocalResult);

                }
            }

            // Every leftover row is deleted whatever its SyncStatus, including rows created
            // locally that Azure does not list.
            await RemoveFromDatabaseAsync(localItems.Values);
        }
        catch (Exception e)
        {
            // Errors already merged from earlier items are kept alongside this one.
            result.WithError(e.Message);
        }

        return result;
    }

    /// <summary>
    /// The passed entity supplies only the patch, the name and the Id. The returned object is the
    /// tracked database row, and no try/catch wraps the Azure errors.
    /// </summary>
    public async Task<AutomationRunbook> UpdateAsync(AutomationRunbook entity)
    {
        var patch = entity.GetPatchData();

        var response = await collection.GetAsync(entity.Name).ConfigureAwait(false);
        var resource = (await response.Value.UpdateAsync(patch).ConfigureAwait(false)).Value;
        var localEntity = await GetRunbookAsync(entity.Id).ConfigureAwait(false);
        resource.Data.UpdateEntity(localEntity);
        // State is set after UpdateEntity so that the copied remote data cannot overwrite the Edit
        // state.
        localEntity.State = AutomationRunbookState.Edit;
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return localEntity;
    }

    public async Task<AutomationRunbook> CreateAsync(AutomationRunbook entity)
    {
        var parameters = entity.GetCreateOrUpdateContent();

        var operation = await collection.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, entity.Name, parameters).ConfigureAwait(false);

        var resource = operation.Value;
        resource.Data.UpdateEntity(entity);

        // Without a draft the method returns right after the remote create, without adding the
        // entity to the context.
        if (entity.Draft == null)
        {
            return entity;
        }

        var draftStream = entity.Draft.Content.GenerateStream();
        await resource.ReplaceContentRunbookDraftAsync(global::Azure.WaitUntil.Completed, draftStream).ConfigureAwait(false);

        // The draft metadata is read back after the upload so entity.Draft reflects what Azure
        // stored.
        var newDraft =  await resource.GetRunbookDraftAsync().ConfigureAwait(false);
        newDraft.Value.UpdateEntity(entity.Draft);

        dbContext.Runbooks.Add(entity);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);

        return entity;
    }

    public async Task<AutomationRunbook> UploadDraftAsync(AutomationRunbook runbook)
    {
        EnsureThat.Ensure.That(runbook).IsNotNull();
        EnsureThat.Ensure.That(runbook.Draft).IsNotNull();

        try
        {
            var update = runbook.GetPatchData();

            var response = await collection.GetAsync(runbook.Name).ConfigureAwait(false);
            // Metadata is patched before the draft content is replaced, and both calls act on the
            // resource returned by the patch.
            var resource = (await response.Value.UpdateAsync(update).ConfigureAwait(false)).Value;

            var localEntity = await GetRunbookAsync(runbook.Id).ConfigureAwait(false);
            // The draft is loaded explicitly so the null check below chooses correctly between
            // creating a draft row and updating the existing one.
            await dbContext.Entry(localEntity).Reference(r => r.Draft).LoadAsync();

            resource.Data.UpdateEntity(localEntity);
            localEntity.State = AutomationRunbookState.Edit;

            var draftStream = runbook.Draft.Content.GenerateStream();
            await resource.ReplaceContentRunbookDraftAsync(global::Azure.WaitUntil.Completed, draftStream).ConfigureAwait(false);

            var draft = (await resource.GetRunbookDraftAsync().ConfigureAwait(false)).Value;

            if (localEntity.Draft == null)
            {
                localEntity.Draft = draft.CreateEntity();
                // The new draft is linked to the existing runbook row through RunbookId.
                localEntity.Draft.RunbookId = localEntity.Id;
            }
            else
            {
                draft.UpdateEntity(localEntity.Draft);
            }

            // The local draft content is taken from the incoming runbook rather than read back
            // from Azure.
            localEntity.Draft.Content = runbook.Draft.Content;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);

            return localEntity;
        }
        catch (Exception ex)
        {
            throw new AzureIntegrationException(ex.Message, ex);
        }
    }

    private async Task DoAddLocalAsync(AutomationRunbookResource resource)
    {
        // The resource is fetched again, so CreateEntity works from a direct GET rather than from
        // the item passed in.
        resource = (await resource.GetAsync().ConfigureAwait(false)).Value;
        var entity = resource.Data.CreateEntity(Account);

        if (resource.HasPublishedContext())
        {
            var content = await resource.GetContentAsync().ConfigureAwait(false);
            entity.Content = new AutomationRunbookContent { Content = content.Value, Runbook = entity };
        }

        if (resource.HasDraftContent())
        {
            var draft = await resource.GetRunbookDraftAsync().ConfigureAwait(false);
            var content = await resource.GetContentRunbookDraftAsync().ConfigureAwait(false);
            entity.Draft = draft.Value.CreateEntity();
            entity.Draft.Content = content.Value;
        }

        dbContext.Runbooks.Add(entity);

        try
        {
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch
        {
            if (entity.Content != null)
            {
                dbContext.Entry(entity.Content).State = EntityState.Detached;
            }

            if (entity.Draft != null)
            {
                dbContext.Entry(entity.Draft).State = EntityState.Detached;
            }

            dbContext.Entry(entity).State = EntityState.Detached;
            throw;
        }
    }

    private async Task<Dictionary<string, AutomationRunbook>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Only rows belonging to this client's account are returned.
        return await dbContext.Runbooks
            .Where(v => v.AccountId == Account.Id)
            .ToDictionaryAsync(x => x.ResourceId, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Every caller in this class uses the default includeDraft = false and loads navigations
    /// explicitly where needed. A missing Id throws RunbookStudioException.
    /// </summary>
    private async Task<AutomationRunbook> GetRunbookAsync(int id, bool includeDraft = false)
    {
        var query = dbContext.Runbooks.AsQueryable();

        if (includeDraft)
        {
            query = query.Include(r => r.Draft);
        }

        return await query.FirstOrDefaultAsync(r => r.Id == id).ConfigureAwait(false)
            ?? throw new RunbookStudioException($"Runbook with ID {id} not found.");
    }

    /// <summary>
    /// All removals are saved together in one SaveChangesAsync call.
    /// </summary>
    private async Task RemoveFromDatabaseAsync(IEnumerable<AutomationRunbook> entities)
    {
        foreach (var item in entities)
        {
            dbContext.Remove(item);
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// A remote change takes precedence: when IsChangedFrom reports a difference, Azure's state is
    /// pulled down, and only otherwise are pending local edits pushed up.
    /// </summary>
    private async Task DoSynchronizeAsync(AutomationRunbook entity, AutomationRunbookResource resource)
    {
        if (resource.IsChangedFrom(entity))
        {
            await SynchronizeRemoteChangesAsync(entity, resource).ConfigureAwait(false);
        }
        else
        {
            await SynchronizeLocalChangesAsync(entity, resource);
        }
    }

    private async Task SynchronizeLocalChangesAsync(AutomationRunbook entity, AutomationRunbookResource resource)
    {
        // SyncStatus values other than these two cause no action.
        switch (entity.SyncStatus)
        {
            case SyncStatus.ModifiedOnPrem:
                await UpdateAsync(entity).ConfigureAwait(false);
                break;

            case SyncStatus.DeletedOnPrem:
                await DeleteAsync(entity).ConfigureAwait(false);
                break;
        }
    }

    private async Task SynchronizeRemoteChangesAsync(AutomationRunbook entity, AutomationRunbookResource resource)
    {
        // A row deleted locally but changed remotely is passed to DeleteConflict, and the method
        // returns without calling SaveChangesAsync here.
        if (entity.SyncStatus == SyncStatus.DeletedOnPrem)
        {
            resource.Data.DeleteConflict(entity);
            return;
        }

        resource = (await resource.GetAsync().ConfigureAwait(false)).Value;
        resource.Data.UpdateEntity(entity);

        if (resource.HasPublishedContext())
        {
            await dbContext.Entry(entity).Reference(r => r.Content).LoadAsync().ConfigureAwait(false);
            var content = await resource.GetContentAsync().ConfigureAwait(false);

            if (entity.Content == null)
            {
                entity.Content = new AutomationRunbookContent { Runbook = entity, Content = content.Value };
            }
            else
            {
                entity.Content.Content = content.Value;
            }
        }

        if (resource.HasDraftContent())
        {
            await dbContext.Entry(entity).Reference(r => r.Draft).LoadAsync().ConfigureAwait(false);
            var draft  = (await resource.GetRunbookDraftAsync().ConfigureAwait(false)).Value;

            if (entity.Draft == null)
            {
                entity.Draft = draft.CreateEntity();
            }
            else if (entity.Draft.IsChanged(draft))
            {
                draft.UpdateEntity(entity.Draft);
            }

            var draftContent = await resource.GetContentRunbookDraftAsync().ConfigureAwait(false);
            entity.Draft.Content = draftContent.Value;
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The exception is turned into a failed result so that one bad runbook does not stop the
    /// synchronization loop.
    /// </summary>
    private async Task<FluentResults.Result> AddLocalAsync(AutomationRunbookResource resource)
    {
        try
        {
            await DoAddLocalAsync(resource).ConfigureAwait(false);
            return FluentResults.Result.Ok();
        }
        catch (Exception ex)
        {
            return FluentResults.Result.Fail($"Failed to add runbook {resource.Id}. {ex.Message}");
        }
    }

    private async Task<FluentResults.Result> SynchronizeAsync(AutomationRunbook entity, AutomationRunbookResource resource)
    {
        try
        {
            await DoSynchronizeAsync(entity, resource).ConfigureAwait(false);
            return FluentResults.Result.Ok();
        }
        catch (Exception ex) when (resource != null)
        {
            return FluentResults.Result.Fail($"Failed to update runbook {resource.Id}. {ex.Message}");
        }
        catch (Exception ex) when (entity != null)
        {
            return FluentResults.Result.Fail($"Failed to update runbook {entity.ResourceId}. {ex.Message}");
        }
    }
}
