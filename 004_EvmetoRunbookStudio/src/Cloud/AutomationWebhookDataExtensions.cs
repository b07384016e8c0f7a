/*
 * Maps Azure Automation webhook data onto local AutomationWebhook entities. CreateEntity sets the
 * name, resource id, runbook name and creation time, then delegates to UpdateEntity, which
 * overwrites every synced field and marks the entity synchronized with an empty status message.
 * Account and runbook links are not set here.
 */
using System.Linq;

using Azure.ResourceManager.Automation;

using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationWebhookDataExtensions
{
    public static AutomationWebhook CreateEntity(this AutomationWebhookData source)
    {
        var entity = new AutomationWebhook(source.Name)
        {
            ResourceId = source.Id.ToString(),
            RunbookName = source.RunbookName,
            CloudCreatedOn = source.CreatedOn?.TrimMilliseconds()
        };

        UpdateEntity(source, entity);
        return entity;
    }

    public static void UpdateEntity(this AutomationWebhookData source, AutomationWebhook entity)
    {
        entity.ExpiresOn = source.ExpireOn;
        entity.RunOn = source.RunOn ?? string.Empty;
        entity.StatusMessage = string.Empty;
        entity.SyncStatus = SyncStatus.Synchronized;
        entity.ResourceId = source.Id.ToString();
        entity.RunbookName = source.RunbookName;
        // A missing enabled flag becomes false.
        entity.IsEnabled = source.IsEnabled ?? default;
        entity.Description = source.Description ?? string.Empty;
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
        // A new dictionary replaces the old one on each call, so keys removed in the cloud also
        // disappear locally.
        entity.Parameters = source.Parameters.ToDictionary(kv => kv.Key, kv => kv.Value);
    }
}
