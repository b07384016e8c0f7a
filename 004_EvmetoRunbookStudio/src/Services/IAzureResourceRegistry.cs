using System;
using System.Collections.Generic;
using DynamicData;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// In-memory store of Azure entities keyed by resource id, with change streams for views.
    /// </summary>
    public interface IAzureResourceRegistry
    {
        /// <summary>
        /// An entity whose resource id exists replaces the stored one.
        /// </summary>
        void AddOrUpdate(AzureEntity entity);
        void AddOrUpdate(IEnumerable<AzureEntity> entities);
        
        /// <summary>
        /// Tests whether any entity of type T exists in the registry, matching the specified predicate.
        /// </summary>
        bool Any<T>(Func<T, bool>? predicate = null) where T : AzureEntity;
        
        /// <summary>
        /// Get an observable of items of type T
        /// </summary>
        IObservable<IChangeSet<T, string>> Connect<T>(Func<T, bool>? predicate = null) where T : AzureEntity;
        
        /// <summary>
        /// Get an observable of AutomationEntity items of type T for the requested automation account
        /// </summary>
        IObservable<IChangeSet<T, string>> Connect<T>(AutomationAccount automationAccount, Func<T, bool>? predicate = null) where T : AutomationEntity;
        /// <summary>
        /// Returns null when no entity has this resource id.
        /// </summary>
        AzureEntity? FindByResourceId(string resourceId);
        /// <summary>
        /// Also returns null when the entity exists but is not a T.
        /// </summary>
        T? FindByResourceId<T>(string resourceId) where T : AzureEntity;
        /// <summary>
        /// This T is not constrained to AzureEntity, unlike most methods here.
        /// </summary>
        T? FirstOrDefault<T>(Func<T, bool> predicate);
        /// <summary>
        /// Removal raises change-set events for connected subscribers.
        /// </summary>
        void Remove(AzureEntity entity);
        void Remove(IEnumerable<AzureEntity> entities);
        /// <summary>
        /// Returns a snapshot that later changes do not update.
        /// </summary>
        IReadOnlyList<AzureEntity> ToList();
        IReadOnlyList<T> ToList<T>() where T : AzureEntity;

        /// <summary>
        /// List all entities of the specified type, matching the specified predicate.
        /// </summary>
        IReadOnlyList<T> ToList<T>(Func<T, bool> predicate) where T : AzureEntity;
        /// <summary>
        /// Groups several changes into one update through the given updater.
        /// </summary>
        void Update(Action<RegistryUpdater> updaterAction);

        /// <summary>
        /// Gets all entities of type T in the registry, which match the specified predicate
        /// </summary>
        IEnumerable<T> Where<T>(Func<T, bool> predicate);
    }
}
