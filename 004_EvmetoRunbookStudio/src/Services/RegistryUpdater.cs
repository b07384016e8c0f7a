/*
 * Passes AzureEntity changes to a DynamicData source updater, exposing only its add, load, refresh
 * and remove operations for that entity type.
 */
using DynamicData;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services;
public sealed class RegistryUpdater
{
    private readonly ISourceUpdater<AzureEntity, string> _sourceUpdater;

    public RegistryUpdater(ISourceUpdater<AzureEntity, string> sourceUpdater)
    {
        // The updater is stored without a null check.
        _sourceUpdater = sourceUpdater;
    }

    public void AddOrUpdate(IEnumerable<AzureEntity> items)
    {
        _sourceUpdater.AddOrUpdate(items);
    }

    public void AddOrUpdate(AzureEntity item)
    {
        _sourceUpdater.AddOrUpdate(item);
    }

    public void Load(IEnumerable<AzureEntity> items)
    {
        // Unlike AddOrUpdate, DynamicData's Load first clears every existing item and then adds
        // these.
        _sourceUpdater.Load(items);
    }

    public void Refresh(IEnumerable<AzureEntity> items)
    {
        // Refresh keeps the stored items and emits refresh changes, so downstream filters and
        // sorts evaluate them again.
        _sourceUpdater.Refresh(items);
    }

    public void Refresh(AzureEntity item)
    {
        _sourceUpdater.Refresh(item);
    }

    public void Remove(IEnumerable<AzureEntity> items)
    {
        _sourceUpdater.Remove(items);
    }

    public void Remove(AzureEntity item)
    {
        _sourceUpdater.Remove(item);
    }
}
