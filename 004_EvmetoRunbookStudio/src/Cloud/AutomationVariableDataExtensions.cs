/*
 * Copies Azure Automation variable data onto local AutomationVariable entities. CreateEntity sets
 * the identity and account link, then defers to UpdateEntity. UpdateEntity marks the entity
 * synchronized, clears its status message, stamps the local modification time and copies the cloud
 * timestamps with milliseconds trimmed.
 */
using System;

using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;

using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationVariableDataExtensions
{
    public static AutomationVariable CreateEntity(this AutomationVariableData source, AutomationAccount account)
    {
        var entity = new AutomationVariable(source.Name)
        {
            AccountId = account.Id,
            ResourceId = source.Id.ToString(),
            CloudCreatedOn = source.CreatedOn?.TrimMilliseconds()
        };

        UpdateEntity(source, entity);

        return entity;
    }

    public static void UpdateEntity(this AutomationVariableData source, AutomationVariable entity, bool shallow = false)
    {
        entity.StatusMessage = string.Empty;
        entity.SyncStatus = SyncStatus.Synchronized;
        entity.Description = source.Description ?? string.Empty;
        entity.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();

        // With shallow set, metadata and sync state are refreshed but Value keeps whatever the
        // entity already held.
        if (shallow)
        {
            return;
        }

        entity.Value = source.Value;
    }
}
