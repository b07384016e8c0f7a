/*
 * Keeps a local Entity Framework table of automation entities in step with the matching Azure
 * resources of one automation account. Derived clients supply the remote and local steps through
 * the abstract methods. This base runs each create, update or refresh against the cloud first,
 * then saves the shared DbContext, and turns any failure into an AzureIntegrationException.
 * SynchronizeAsync fetches both lists at once and pairs them by resource id. For each pair it
 * decides from the entity's SyncStatus whether to push local changes, pull remote ones, delete, or
 * mark a conflict. Failures on single items are gathered as errors in one Result instead of
 * stopping the pass.
 */
using Azure;
using Azure.ResourceManager.Models;
using FluentResults;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;

using Microsoft.EntityFrameworkCore;

using MoreLinq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Client for an automation object with implementations
    /// of database functionality
    /// </summary>
    public abstract class AutomationEntityClient<TEntity, TResourceData>(
        AutomationDbContext dbContext,
        AutomationAccount account) : IAutomationEntityClient<TEntity>, IAutomationEntityClient
        where TEntity : AutomationEntity
        where TResourceData : ResourceData
    {
        /// <summary>
        /// Non-generic entry points for callers that hold the base AutomationEntity type. Each
        /// checks the runtime type against TEntity before casting, then forwards to the typed
        /// overload without a cancellation token.
        /// </summary>
        public async Task<AutomationEntity> CreateAsync(AutomationEntity entity)
        {
            Ensure.Type.IsOfType(entity, typeof(TEntity));

            return await CreateAsync((TEntity)entity).ConfigureAwait(false);
        }

        public async Task DeleteAsync(AutomationEntity entity)
        {
            Ensure.Type.IsOfType(entity, typeof(TEntity));

            await DeleteAsync((TEntity)entity).ConfigureAwait(false);
        }

        public async Task<AutomationEntity> UpdateAsync(AutomationEntity entity)
        {
            Ensure.Type.IsOfType(entity, typeof(TEntity));

            return await UpdateAsync((TEntity)entity).ConfigureAwait(false);
        }

        public async Task RefreshAsync(AutomationEntity entity)
        {
            Ensure.Type.IsOfType(entity, typeof(TEntity));

            await RefreshAsync((TEntity)entity).ConfigureAwait(false);
        }

        /// <summary>
        /// Null-checked when the client is built. Its Id limits GetRunbookId to runbooks of this
        /// account.
        /// </summary>
        public AutomationAccount Account { get; } = Ensure.Any.IsNotNull(account);

        /// <summary>
        /// Creates the resource remotely, then saves whatever CreateRemoteAsync staged in the
        /// DbContext. If either step throws, the caller gets an AzureIntegrationException that
        /// carries the original message text but not the original exception.
        /// </summary>
        public async Task<TEntity> CreateAsync(TEntity entity, CancellationToken cancellationToken = default)
        {
            try
            {
                var newEntity = await CreateRemoteAsync(entity).ConfigureAwait(false);

                await SaveAllChangesAsync().ConfigureAwait(false);

                return newEntity;
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException($"Failed to create Azure resource {entity.ResourceId}. {ex.Message}");
            }
        }

        public async Task DeleteAsync(TEntity entity)
        {
            try
            {
                // Looks the row up by the entity's runtime type and Id. When no row exists, the
                // local step is skipped and only the remote delete runs.
                var localObjectToDelete = await DbContext.FindAsync(entity.GetType(), entity.Id).ConfigureAwait(false);

                if (localObjectToDelete is not null)
                {
                    DbContext.Remove(localObjectToDelete);

                    await SaveAllChangesAsync().ConfigureAwait(false);
                }

                // The local removal is already saved before this remote call. A NotFound
                // RequestFailedException from any step ends the call without error, so deleting a
                // resource that is already gone from the cloud counts as done.
                await DeleteRemoteAsync(entity).ConfigureAwait(false);
            }
            catch (RequestFailedException ex) when (ex.Status == (int)HttpStatusCode.NotFound)
            {
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException($"Failed to delete Azure resource {entity.ResourceId}. {ex.Message}");
            }
        }

        /// <summary>
        /// Same pattern as CreateAsync: the remote update comes first, then the save of anything
        /// UpdateRemoteAsync staged locally.
        /// </summary>
        public async Task<TEntity> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default)
        {
            try
            {
                var updatedEntity = await UpdateRemoteAsync(entity).ConfigureAwait(false);

                await SaveAllChangesAsync().ConfigureAwait(false);

                return updatedEntity;
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException($"Failed to update Azure resource {entity.ResourceId}. {ex.Message}");
            }
        }

        /// <summary>
        /// This method keeps the inner exception when it wraps one. Failures on single items during
        /// the pass are not thrown; they come back as errors in the Result.
        /// </summary>
        public async Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                return await TrySynchronizeAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }

        public async Task RefreshAsync(TEntity entity, CancellationToken cancellationToken = default)
        {
            try
            {
                // Reads the cloud copy by name, writes it over the local row with the entity's Id,
                // and then saves.
                var remoteItem = await GetResourceDataAsync(entity.Name).ConfigureAwait(false);

                await UpdateLocalAsync(entity.Id, remoteItem);

                await SaveAllChangesAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException($"Failed to download Azure resource {entity.ResourceId}. {ex.Message}");
            }
        }

        /// <summary>
        /// Create the entity on the backend service
        /// </summary>
        protected abstract Task<TEntity> CreateRemoteAsync(TEntity entity);

        /// <summary>
        /// Create the local database entry for the remote data
        /// </summary>
        protected abstract Task CreateLocalAsync(TResourceData resourceData);

        /// <summary>
        /// Get the remote resource data
        /// </summary>
        protected abstract Task<TResourceData> GetResourceDataAsync(string name);

        /// <summary>
        /// Update the entity on the backend service
        /// </summary>
        protected abstract Task<TEntity> UpdateRemoteAsync(TEntity entity);

        /// <summary>
        /// Update the item in the local database
        /// </summary>
        protected abstract Task UpdateLocalAsync(int id, TResourceData resourceData);

        /// <summary>
        /// Delete the item from the backend service
        /// </summary>
        protected abstract Task DeleteRemoteAsync(TEntity entity);

        /// <summary>
        /// Get the list of items in the local database
        /// </summary>
        protected abstract Task<List<TEntity>> GetLocalItemsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Get the list of items from the backend service
        /// </summary>
        protected abstract Task<List<TResourceData>> GetRemoteItemsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the Id of the first runbook in this account with the given name, or 0 when none
        /// matches. AsNoTracking keeps the runbook out of the change tracker that
        /// SaveAllChangesAsync later flushes.
        /// </summary>
        protected int GetRunbookId(string runbookName)
        {
            return DbContext
                .Runbooks
                .AsNoTracking()
                .Where(rb => rb.AccountId == Account.Id && rb.Name == runbookName)
                .FirstOrDefault()?.Id ?? 0;
        }

        protected AutomationDbContext DbContext { get; } = Ensure.Any.IsNotNull(dbContext);

        /// <summary>
        /// Each save in this class goes through here. It writes every change staged in the shared
        /// context, including changes made by the abstract methods.
        /// </summary>
        protected async Task SaveAllChangesAsync()
        {
            await DbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Remote data that is new or differs from the local entity wins the first check and goes
        /// to SynchronizeRemoteChangesAsync. Otherwise an existing local entity goes to
        /// SynchronizeLocalChanges, with remote either null or unchanged. For example, a pair with
        /// unchanged cloud data and a ModifiedOnPrem entity reaches UpdateAsync and is pushed.
        /// </summary>
        private async Task<Result> Synchronize(TResourceData resourceData, TEntity entity)
        {
            if (resourceData is not null)
            {
                if (entity is null || resourceData.IsChanged(entity))
                {
                    return await SynchronizeRemoteChangesAsync(resourceData, entity).ConfigureAwait(false);
                }
            }

            if (entity is not null)
            {
                // This is a local item which doesn't exist in the cloud correctly.
                // Handling depends on the synchronization status.
                return await SynchronizeLocalChanges(entity, resourceData).ConfigureAwait(false);
            }

            return Result.Ok();
        }

        private async Task<Result> SynchronizeLocalChanges(TEntity local, TResourceData remote)
        {
            try
            {
                // Decides by SyncStatus what a local item with no pending remote change needs.
                // Here remote is null when the cloud has no matching resource. Any exception
                // becomes a failed Result for this item only, including the
                // AzureIntegrationException thrown by CreateAsync, UpdateAsync or DeleteAsync.
                switch (local.SyncStatus)
                {
                    case SyncStatus.CreatedOnPrem:
                        {
                            await CreateAsync(local).ConfigureAwait(false);
                            break;
                        }
                    case SyncStatus.ModifiedOnPrem:
                        {
                            if (remote is not null)
                            {
                                await UpdateAsync(local).ConfigureAwait(false);
                            }
                            else
                            {
                                //The object has been updated locally and an update
                                // didn't take place. Create a new one.
                                await CreateAsync(local).ConfigureAwait(false);
                            }
                            break;
                        }
                    // When the cloud copy is already gone, only the local row needs removing.
                    // Otherwise DeleteAsync removes both.
                    case SyncStatus.DeletedOnPrem:
                        {
                            if (remote is null)
                            {
                                // Deleted remotely
                                DbContext.Remove(local);

                                await SaveAllChangesAsync().ConfigureAwait(false);
                            }
                            else
                            {
                                await DeleteAsync(local).ConfigureAwait(false);
                            }
                            break;
                        }
                    // These statuses need no upload. The local row is removed only when its cloud
                    // resource no longer exists.
                    case SyncStatus.Synchronized:
                    case SyncStatus.UpdateConflict:
                    case SyncStatus.UploadError:
                        {
                            if (remote is null)
                            {
                                // Deleted remotely
                                DbContext.Remove(local);

                                await SaveAllChangesAsync().ConfigureAwait(false);
                            }
                            break;
                        }
                    // Any other status, such as DeletedOnPremConflict, leaves the item untouched
                    // in this pass.
                    default:
                        break;
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        private async Task<Result> SynchronizeRemoteChangesAsync(TResourceData resourceData, TEntity entity)
        {
            try
            {
                // When entity is null the pattern does not match, and the else branch creates a
                // local row from the remote data.
                if (entity?.SyncStatus is SyncStatus status)
                {
                    switch (status)
                    {
                        // A local delete that meets a remote change is not pushed. It is only
                        // marked DeletedOnPremConflict, so a later pass can decide.
                        case SyncStatus.DeletedOnPrem:
                            entity.SyncStatus = SyncStatus.DeletedOnPremConflict;
                            break;
                        // A local edit or creation that meets a remote change is marked
                        // UpdateConflict. The cloud timestamps are recorded, and the local
                        // content is kept.
                        case SyncStatus.CreatedOnPrem:
                        case SyncStatus.ModifiedOnPrem:
                            entity.SyncStatus = SyncStatus.UpdateConflict;
                            entity.CloudCreatedOn = resourceData.GetCreatedOn();
                            entity.CloudLastModifiedOn = resourceData.GetLastModifiedOn();
                            break;
                        // With no local edits pending, the cloud version overwrites the local row.
                        case SyncStatus.Synchronized:
                            await UpdateLocalAsync(entity.Id, resourceData);
                            break;
                        // Returns early, so nothing is saved for other statuses.
                        default:
                            return Result.Ok();
                    }
                }
                else
                {
                    // This is a new object that doesn't exist locally.
                    await CreateLocalAsync(resourceData).ConfigureAwait(false);
                }

                // Saves the status changes or the new row staged above in one call.
                await SaveAllChangesAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }

            return Result.Ok();
        }

        private async Task<Result> TrySynchronizeAsync(CancellationToken cancellationToken)
        {
            var result = Result.Ok();

            // Both reads start before either is awaited, so they run at the same time. After
            // WhenAll, reading .Result does not block.
            var getLocalItems = GetLocalItemsAsync(cancellationToken);
            var getRemoteItems = GetRemoteItemsAsync(cancellationToken);

            await Task.WhenAll(getLocalItems, getRemoteItems).ConfigureAwait(false);

            var localItems = getLocalItems.Result;

            // Full outer join of the remote Id, as a string, against the local ResourceId, using
            // default string equality. A remote-only item gives (remote, null), a local-only item
            // gives (null, local), and a match gives both.
            var joinedItems = getRemoteItems.Result.FullJoin(
                localItems,
                remote => remote.Id.ToString(),
                local => local.ResourceId,
                remote => new Tuple<TResourceData, TEntity>(remote, default),
                local => new Tuple<TResourceData, TEntity>(default, local),
                (remote, local) => new Tuple<TResourceData, TEntity>(remote, local));

            foreach (var (resourceData, entity) in joinedItems)
            {
                // Cancellation stops the loop between items and returns the errors gathered so
                // far, without throwing.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var resultSync = await Synchronize(resourceData, entity).ConfigureAwait(false);

                // Adds this item's errors to the shared result, so one failure marks the whole
                // pass failed without stopping the other items. For example, three items with one
                // failing give a Result that holds one error.
                result.WithErrors(resultSync.Errors);
            }


            return result;
        }
    }
}
