/*
 * Mirrors saved automation entities into an IAzureResourceRegistry. Before each save on an
 * AutomationDbContext, SavingChanges snapshots the tracked AzureEntity entries into a map keyed by
 * context instance id. After a successful save, SavedChanges takes that snapshot out and commits
 * it. Canceled and failed saves drop the snapshot, so the registry changes only for saves that
 * reached the database. Other context types pass straight to the base hooks.
 */
using System.Collections.Concurrent;

using EnsureThat;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Splat;

using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.Database;

/// <summary>
/// Keeps the Azure resource registry in step with entities saved through an automation context.
/// </summary>
public sealed class RegistrySyncInterceptor : SaveChangesInterceptor, IEnableLogger
{
    private readonly IAzureResourceRegistry _registry;
    /// <summary>
    /// Holds at most one pending snapshot per context instance between the saving and saved hooks;
    /// the concurrent map lets contexts on different threads share this interceptor.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SaveChangesData> _dataCache = new ConcurrentDictionary<Guid, SaveChangesData>();

    public RegistrySyncInterceptor(IAzureResourceRegistry registry)
    {
        _registry = EnsureArg.IsNotNull(registry);
    }

    /// <summary>
    /// The cancel and failure hooks, sync and async, discard the pending snapshot, so a later save
    /// on the same context doesn't hit the duplicate check in StoreTrackedChanges.
    /// </summary>
    public override void SaveChangesCanceled(DbContextEventData eventData)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            Remove(dbContext.ContextId.InstanceId);
        }

        base.SaveChangesCanceled(eventData);
    }

    public override Task SaveChangesCanceledAsync(DbContextEventData eventData, CancellationToken cancellationToken = default)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            Remove(dbContext.ContextId.InstanceId);
        }

        return base.SaveChangesCanceledAsync(eventData, cancellationToken);
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            Remove(dbContext.ContextId.InstanceId);
        }

        base.SaveChangesFailed(eventData);
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            Remove(dbContext.ContextId.InstanceId);
        }

        return base.SaveChangesFailedAsync(eventData, cancellationToken);
    }

    /// <summary>
    /// Runs only after the write succeeded; the async variant also commits synchronously, and the
    /// row count is passed through unchanged.
    /// </summary>
    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            CommitTrackedChanges(dbContext);
        }

        return base.SavedChanges(eventData, result);
    }

    public override ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, CancellationToken cancellationToken = default)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            CommitTrackedChanges(dbContext);
        }

        return base.SavedChangesAsync(eventData, result, cancellationToken);
    }

    /// <summary>
    /// The snapshot has to be taken before saving, because afterwards EF Core marks added and
    /// modified entries Unchanged and detaches deleted ones, so their states are lost.
    /// </summary>
    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            StoreTrackedChanges(dbContext);
        }

        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        if (eventData.Context is AutomationDbContext dbContext)
        {
            StoreTrackedChanges(dbContext);
        }

        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private void CommitTrackedChanges(AutomationDbContext dbContext)
    {
        var contextId = dbContext.ContextId.InstanceId;

        // TryRemove takes the snapshot out before committing, so it is committed at most once;
        // when no snapshot exists, nothing happens.
        if (_dataCache.TryRemove(contextId, out var data))
        {
            var commitResult = data.Commit(dbContext);
            LogErrorsIfAny(commitResult);
        }
    }

    /// <summary>
    /// Writes each error message as a warning; an error-free result logs nothing.
    /// </summary>
    private void LogErrorsIfAny(Result result)
    {
        foreach (var error in result.Errors)
        {
            this.Log().Warn(error.Message);
        }
    }

    private void Remove(Guid id)
    {
        _dataCache.TryRemove(id, out _);
    }

    private void StoreTrackedChanges(AutomationDbContext dbContext)
    {
        var contextId = dbContext.ContextId.InstanceId;
        var data = new SaveChangesData(dbContext.ChangeTracker.Entries(), _registry);

        // A second snapshot for the same instance id means an earlier save never reached a saved,
        // canceled or failed hook; throwing here stops this save.
        if (!_dataCache.TryAdd(contextId, data))
        {
            throw new InvalidOperationException(
                $"Failed to add SaveChangesData to the data cache for context {contextId}. " +
                "This may indicate concurrent save operations on the same context instance.");
        }
    }

    private class SaveChangesData
    {
        private readonly IAzureResourceRegistry _registry;
        private readonly List<AzureEntity> _addOrUpdate = new List<AzureEntity>();
        private readonly List<AzureEntity> _remove = new List<AzureEntity>();

        public SaveChangesData(IEnumerable<EntityEntry> entries, IAzureResourceRegistry registry)
        {
            _registry = EnsureArg.IsNotNull(registry);
            EnsureArg.IsNotNull(entries);

            CacheChanges(entries);
        }

        /// <summary>
        /// Pushes all added or modified entities first, then removes all deleted ones in one call,
        /// and clears both lists, so calling Commit again does nothing; it always returns Ok.
        /// </summary>
        public Result Commit(AutomationDbContext dbContext)
        {
            EnsureArg.IsNotNull(dbContext);

            foreach (var entity in _addOrUpdate)
            {
                // Looks the entity up again by its runtime type and Id, so the registry gets the
                // stored instance when FindById returns one and otherwise the snapshot's own
                // object.
                var stored = AutomationDbContextExtensions.FindById(dbContext, entity.GetType(), entity.Id);
                _registry.AddOrUpdate(stored ?? entity);
            }

            _addOrUpdate.Clear();

            _registry.Remove(_remove);
            _remove.Clear();

            return Result.Ok();
        }

        /// <summary>
        /// Only AzureEntity entries count; Unchanged and Detached entries fall through the switch,
        /// so a save with no Azure changes leaves both lists empty.
        /// </summary>
        private void CacheChanges(IEnumerable<EntityEntry> entries)
        {
            foreach (var entry in entries)
            {
                if (entry.Entity is AzureEntity entity)
                {
                    switch (entry.State)
                    {
                        case EntityState.Deleted:
                            _remove.Add(entity);
                            break;

                        case EntityState.Modified:
                        case EntityState.Added:
                            _addOrUpdate.Add(entity);
                            break;
                    }
                }
            }
        }
    }
}
