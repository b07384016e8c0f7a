/*
 * Maps Azure connection data onto local AutomationConnection entities, either building a new one
 * or refreshing an existing one. Both paths clear the status message, mark the record Pending,
 * stamp LastModifiedOn with the current UTC time trimmed of milliseconds, and copy the cloud
 * timestamps trimmed the same way. Field values are copied with null values turned into empty
 * strings, unless the update is asked to keep the existing ones.
 */
using System.Linq;

using Azure.ResourceManager.Automation;

using EnsureThat;

using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationConnectionDataExtensions
{
    public static AutomationConnection CreateEntity(this global::Azure.ResourceManager.Automation.AutomationConnectionData source)
    {
        // ConnectionTypeName is set only here; UpdateEntity never changes it on an existing
        // entity.
        var entity = new AutomationConnection(source.Name)
        {
            ResourceId = source.Id.ToString(),
            ConnectionTypeName = source.ConnectionTypeName,
            StatusMessage = string.Empty,
            SyncStatus = SyncStatus.Pending,
            Description = source.Description ?? string.Empty,
            LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds(),
            CloudCreatedOn = source.CreatedOn?.TrimMilliseconds(),
            CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds()
        };

        // A null value becomes an empty string, so {"User": null} is stored as {"User": ""}.
        entity.FieldValues = source.FieldDefinitionValues.ToDictionary(kv => kv.Key, kv => kv.Value ?? string.Empty);

        return entity;
    }

    /// <summary>
    /// With preserveVariableValues set, metadata is refreshed but existing field values are kept untouched.
    /// </summary>
    public static void UpdateEntity(this global::Azure.ResourceManager.Automation.AutomationConnectionData source, AutomationConnection entity, bool preserveVariableValues = false)
    {
        // Every update clears the status message and marks the record Pending, so it needs
        // syncing again.
        entity.StatusMessage = string.Empty;
        entity.ResourceId = source.Id.ToString();
        entity.SyncStatus = SyncStatus.Pending;
        entity.Description = source.Description ?? string.Empty;
        entity.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();

        // This early return comes after the metadata has been refreshed, so the entity is still
        // marked Pending with new timestamps while its FieldValues stay as they were.
        if (preserveVariableValues)
        {
            return;
        }

        // The dictionary is replaced rather than merged, so a field removed in the cloud also
        // disappears locally.
        entity.FieldValues = source.FieldDefinitionValues.ToDictionary(kv => kv.Key, kv => kv.Value ?? string.Empty);
    }
}
