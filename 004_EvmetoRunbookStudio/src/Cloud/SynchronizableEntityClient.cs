using Azure.ResourceManager.Models;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using MoreLinq;
using Splat;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
///     Represents a client for synchronizing entities with a remote data source.
/// </summary>
/// <typeparam name="TEntity"> The type of entity being synchronized. </typeparam>
/// <typeparam name="TResourceData"> The type of resource data. </typeparam>
public abstract class SynchronizableEntityClient<TEntity, TResourceData> : ISynchronizableEntityClient<TEntity>, IEnableLogger
    where TEntity : AzureEntity where TResourceData : ResourceData
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SynchronizableEntityClient{TEntity,TResourceData}" /> class.
    /// </summary>
    /// <param name="dbContext"> The <see cref="AutomationDbContext" /> instance. </param>
    protected SynchronizableEntityClient(AutomationDbContext dbContext)
    {
        DbContext = Ensure.Any.IsNotNull(dbContext);
    }

    /// <summary>
    ///     Synchronizes the entities with the remote data source asynchronously.
    /// </summary>
    /// <param name="cancellationToken"> Optional. A cancellation token to cancel the operation. </param>
    /// <returns> A <see cref="Result" /> indicating the success of the synchronization. </returns>
    public async Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Both loads start before either is awaited so they run together, and any failure from
            // WhenAll is caught below.
            var getLocalItems = GetLocalItemsAsync(cancellationToken);
            var getRemoteItems = GetRemoteItemsAsync(cancellationToken);

            await Task.WhenAll(getLocalItems, getRemoteItems);

            // Reading Result does not block here, because WhenAll has already completed both
            // tasks.
            var localItems = getLocalItems.Result;

            // Full outer join of the cloud resource id string against the stored ResourceId. A
            // remote item with no local match pairs with a null entity, and a local item with no
            // remote match pairs with null resource data. Keys use the default string comparer, so
            // matching is case-sensitive.
            var fullJoin = MoreEnumerable.FullJoin(getRemoteItems.Result,
                                                   localItems,
                                                   r => r.Id.ToString(),
                                                   l => l.ResourceId,
                                                   r => Tuple.Create(r, default(TEntity)),
                                                   _ => Tuple.Create(default(TResourceData), _),
                                                   (r, l) => Tuple.Create(r, l));
            var result = Result.Ok();

            // Pairs are handled one at a time because they share one DbContext, and EF Core does
            // not allow concurrent operations on a context.
            foreach (var (resourceData, entity) in fullJoin)
            {
                var syncResult = await SynchronizeAsync(resourceData, entity);

                // A failing item is recorded rather than ending the loop, so the rest still
                // synchronize; the returned result fails if any item failed.
                result.WithErrors(syncResult.Errors);
            }

            // One save covers every add, update and remove made in this pass.
            await DbContext.SaveChangesAsync(cancellationToken)
                           .ConfigureAwait(false);

            return result;
        }
        catch (Exception ex)
        {
            // Cancellation and any load, join or save error all come back as a failed Result
            // instead of propagating.
            return Result.Fail(ex.Message);
        }
    }

    /// <summary>
    ///     Gets the database context.
    /// </summary>
    protected AutomationDbContext DbContext { get; }

    /// <summary>
    ///     Adds the specified entity to the database.
    /// </summary>
    /// <param name="entity"> The entity to add. </param>
    protected virtual void AddToDatabase(TEntity entity)
    {
        DbContext.Add(entity);
    }

    /// <summary>
    ///     Creates a local copy of the entity from the cloud asynchronously.
    /// </summary>
    /// <param name="resourceData"> The resource data used to create the entity. </param>
    protected abstract Task CreateLocalAsync(TResourceData resourceData);

    /// <summary>
    ///     Gets the local entities asynchronously.
    /// </summary>
    /// <returns> A collection of <typeparamref name="TEntity" />. </returns>
    protected abstract Task<List<TEntity>> GetLocalItemsAsync(CancellationToken cancellationToken);

    /// <summary>
    ///     Gets the remote resource data asynchronously.
    /// </summary>
    /// <returns> The remote resource data. </returns>
    protected abstract Task<List<TResourceData>> GetRemoteItemsAsync(CancellationToken cancellationToken);

    /// <summary>
    ///     Removes the specified entity from the database.
    /// </summary>
    /// <param name="entity"> The entity to remove. </param>
    protected virtual void RemoveFromDatabase(TEntity entity)
    {
        DbContext.Remove(entity);
    }

    /// <summary>
    ///     Updates the local entity with the specified resource data asynchronously.
    /// </summary>
    /// <param name="resourceData"> The updated resource data. </param>
    /// <param name="entity"> The local entity to update. </param>
    protected abstract Task UpdateLocalAsync(TResourceData resourceData, TEntity entity);

    /// <summary>
    ///     Synchronizes the local and remote entity asynchronously.
    /// </summary>
    /// <param name="resourceData"> The resource data retrieved from the cloud entity. </param>
    /// <param name="entity"> The local entity. </param>
    /// <returns> A <see cref="Result" /> indicating the success of the synchronization. </returns>
    private async Task<Result> SynchronizeAsync(TResourceData? resourceData, TEntity? entity)
    {
        try
        {
            switch (resourceData, entity)
            {
                case (null, not null):
                    RemoveFromDatabase(entity);
                    break;
                case (not null, null):
                    await CreateLocalAsync(resourceData);
                    break;
                case (not null, not null):
                    // Update runs only when IsChanged reports a difference, so unchanged entities
                    // are left untouched.
                    if (resourceData.IsChanged(entity))
                    {
                        await UpdateLocalAsync(resourceData, entity);
                    }

                    break;
            }
        }
        catch (Exception ex) when (resourceData != null)
        {
            // The filter lets a failure while removing a local-only entity pass through to the
            // outer catch. That ends the whole pass without saving.
            return Result.Fail($"Failed to synchronize{resourceData.Id}. {ex.Message}");
        }

        return Result.Ok();
    }
}
