/*
 * Keeps Azure Automation entities in the local database only, recording a sync status on each
 * changed row instead of calling Azure. Each method creates its own short-lived context from the
 * factory, reloads the stored row by Id or by resource ID, copies the incoming values onto it and
 * saves. Deletes either drop the row or flag it as removed on premises. Downloads always fail.
 */
using Azure;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services;

public sealed class DisconnectedState : IAzureConnectionState
{
    /// <summary>
    /// A new context is created from this factory for every call, so no tracked state carries over
    /// between calls.
    /// </summary>
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;

    public DisconnectedState(IDbContextFactory<AutomationDbContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public async Task<Result> DeleteAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        Ensure.Any.IsNotNull(entity, nameof(entity));

        try
        {
            // Get the current version of the object from the database.
            await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            // A missing row throws here; the catch below turns that into a failed Result.
            var local = await context.FindAsync(entity.GetType(), new object[] { entity.Id }, cancellationToken) as AutomationEntity ?? throw new InvalidOperationException("Entity not found");

            // delete objects that don't yet exist on Azure
            if (entity.SyncStatus is SyncStatus.CreatedOnPrem or SyncStatus.DeletedOnPrem)
            {
                // The choice is made on the caller's entity status, not the reloaded row's, and
                // the reloaded row is what gets removed or flagged.
                context.Remove(local);
            }
            else
            {
                // mark objects that do exist on azure with sync status removed on premises
                local.MarkAsRemovedOnPremises();
            }

            await context.SaveChangesAsync(cancellationToken);
            return Result.Ok();
        }
        catch (Exception e)
        {
            // Any exception, from lookup or save, becomes a failed Result with the exception
            // attached as its cause.
            return Result.Fail(new Error($"Failed to delete {entity.ResourceId}. Details: {e.Message}").CausedBy(e));
        }
    }

    public async Task<TEntity> CreateOrUpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        Ensure.Any.IsNotNull(entity, nameof(entity));

        // An Id of 0 means the entity was never stored. Any other Id goes to UpdateAsync, whose
        // FirstAsync throws if no row has that Id.
        if (entity.Id == 0)
        {
            return await CreateAsync(entity);
        }
        return await UpdateAsync(entity);
    }

    public async Task<TEntity> CreateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        Ensure.Any.IsNotNull(entity, nameof(entity));
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        var entityId = ResourceIdentifier.Parse(entity.ResourceId);
        // The hard cast throws if the row stored under this resource ID is not a TEntity.
        var current = (TEntity)await context.FindByResourceIdAsync(entityId);

        if (current is not null && current.SyncStatus == SyncStatus.DeletedOnPrem)
        {
            // Reviving a row deleted on premises: copying the stored key into the incoming entity
            // first keeps SetValues from overwriting the tracked key with 0.
            entity.Id = current.Id;
            context.Entry(current).CurrentValues.SetValues(entity);
            current.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();
            current.SyncStatus = SyncStatus.CreatedOnPrem;
        }
        else
        {
            // Reached when no row exists or the existing row has any other status, so the caller's
            // object is inserted as a new row.
            entity.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();
            entity.SyncStatus = SyncStatus.CreatedOnPrem;
            context.Add(entity);
        }

        await context.SaveChangesAsync();

        // In the revive branch this returns the caller's object, whose timestamp and status were
        // not set; only the tracked row got them.
        return entity;
    }

    public Task<Result> DownloadAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        Ensure.Any.IsNotNull(entity, nameof(entity));
        // Nothing is read or written; the entity check still throws on null.
        return Task.FromResult(Result.Fail("Not connected to Azure"));
    }

    public async Task<Result> UpdateAsync(string resourceId, object values, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

            var id = ResourceIdentifier.Parse(resourceId);
            var local = await context.FindByResourceIdAsync(id) ?? throw new InvalidOperationException($"Entity with resource ID {resourceId} not found.");

            // SetValues copies properties with matching names from any object or DTO onto the
            // tracked row.
            context.Entry(local).CurrentValues.SetValues(values);
            local.MarkAsModifiedOnPrem();

            await context.SaveChangesAsync(cancellationToken);

            return Result.Ok();
        }
        catch (Exception exception)
        {
            return Result.Fail(new Error($"Failed to update shared resource {resourceId}. Details: {exception.Message}").CausedBy(exception));
        }
    }

    public async Task<TEntity> UpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        var current = await context.Set<TEntity>().FirstAsync(e => e.Id == entity.Id);
        // Stamp and status are set on the incoming entity so SetValues copies them onto the
        // tracked row; the tracked row is returned.
        entity.LastModifiedOn = DateTimeOffset.Now.TrimMilliseconds();
        entity.SyncStatus = SyncStatus.ModifiedOnPrem;
        context.Entry(current).CurrentValues.SetValues(entity);

        await context.SaveChangesAsync();

        return current;
    }
}
