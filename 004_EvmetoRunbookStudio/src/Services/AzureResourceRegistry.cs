/*
 * Keeps a keyed, observable store of Azure entities, with one entry per ResourceId. Callers add,
 * replace and remove entities singly, in bulk or in one batched edit through RegistryUpdater.
 * Reads filter the stored items by runtime type with OfType, plus an optional predicate. Connect
 * streams the changes for one type, and optionally for one automation account. Dispose releases
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services
{
    public sealed class AzureResourceRegistry : IAzureResourceRegistry, IDisposable
    {
        /// <summary>
        /// Keyed by ResourceId, so adding an entity whose ResourceId is already stored replaces
        /// that entry rather than adding a second one.
        /// </summary>
        private readonly SourceCache<AzureEntity, string> _sourceCache;
        private readonly CompositeDisposable _cleanUp;

        public AzureResourceRegistry()
        {
            _sourceCache = new SourceCache<AzureEntity, string>(a => a.ResourceId);
            // The composite owns the cache, so disposing it in Dispose also disposes the cache.
            _cleanUp = new CompositeDisposable(_sourceCache);
        }

        public bool Any<T>(Func<T, bool>? predicate = null)
            where T : AzureEntity
        {
            // A null predicate matches every item, so Any<T>() just reports whether any entity of
            // type T is stored.
            predicate ??= _ => true;
            return _sourceCache.Items.OfType<T>().Any(predicate);
        }

        public IReadOnlyList<AzureEntity> ToList()
        {
            return _sourceCache.Items.ToArray();
        }

        public IReadOnlyList<T> ToList<T>() where T : AzureEntity
        {
            return _sourceCache.Items.OfType<T>().ToList();
        }

        public IReadOnlyList<T> ToList<T>(Func<T, bool> predicate) where T : AzureEntity
        {
            return _sourceCache.Items.OfType<T>().Where(predicate).ToList();
        }

        /// <summary>
        /// Unlike ToList&lt;T&gt;, T has no constraint here, so it may be any type the entities can
        /// be cast to; the result is default when nothing matches.
        /// </summary>
        public T? FirstOrDefault<T>(Func<T, bool> predicate)
        {
            return _sourceCache.Items.OfType<T>().FirstOrDefault(predicate);
        }

        public IReadOnlyList<T> Where<T>() where T : AzureEntity
        {
            return _sourceCache.Items.OfType<T>().ToList();
        }

        public void AddOrUpdate(AzureEntity entity)
        {
            _ = EnsureThat.Ensure.That(entity, nameof(entity)).IsNotNull();
            _sourceCache.AddOrUpdate(entity);
        }

        public void AddOrUpdate(IEnumerable<AzureEntity> entities)
        {
            _ = EnsureThat.Ensure.That(entities, nameof(entities)).IsNotNull();
            _sourceCache.AddOrUpdate(entities);
        }

        public IObservable<IChangeSet<T, string>> Connect<T>(Func<T, bool>? predicate = null)
            where T : AzureEntity
        {
            predicate ??= _ => true;
            // The filter runs inside the cache, so subscribers only see changes for items of type
            // T that pass predicate, and the cast in Transform cannot fail.
            var filteredStream = _sourceCache.Connect(e => e is T typed && predicate(typed));
            return filteredStream.Transform(e => (T)e);
        }

        public void Remove(AzureEntity entity)
        {
            _ = EnsureThat.Ensure.That(entity, nameof(entity)).IsNotNull();
            _sourceCache.Remove(entity);
        }

        public void Remove(IEnumerable<AzureEntity> entities)
        {
            _ = EnsureThat.Ensure.That(entities, nameof(entities)).IsNotNull();
            _sourceCache.Remove(entities);
        }

        public void Update(Action<RegistryUpdater> updaterAction)
        {
            _ = EnsureThat.Ensure.That(updaterAction, nameof(updaterAction)).IsNotNull();

            // Edit applies every change made by updaterAction as one batch, so Connect subscribers
            // get a single change set rather than one per call.
            _sourceCache.Edit(updater =>
                {
                    var wrappedUpdater = new RegistryUpdater(updater);
                    updaterAction(wrappedUpdater);
                });
        }

        public IObservable<IChangeSet<T, string>> Connect<T>(AutomationAccount automationAccount, Func<T, bool>? predicate = null)
            where T : AutomationEntity
        {
            predicate ??= _ => true;
            // Scopes the stream to one account by comparing AccountId with automationAccount.Id;
            // automationAccount itself is not checked for null.
            var filteredStream = _sourceCache.Connect(e => e is T typed && typed.AccountId == automationAccount.Id && predicate(typed));
            return filteredStream.Transform(e => (T)e);
        }

        public AzureEntity? FindByResourceId(string resourceId)
        {
            // Lookup by key yields null when no entity has this ResourceId.
            return _sourceCache.Lookup(resourceId).ValueOrDefault();
        }

        public T? FindByResourceId<T>(string resourceId) where T : AzureEntity
        {
            // The as cast gives null both when the key is absent and when the stored entity is of
            // another type.
            return FindByResourceId(resourceId) as T;
        }

        public IEnumerable<T> Where<T>(Func<T, bool> predicate)
        {
            // OfType and Where are deferred, so predicate runs only when the caller enumerates the
            // result.
            return _sourceCache.Items.OfType<T>().Where(predicate);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
