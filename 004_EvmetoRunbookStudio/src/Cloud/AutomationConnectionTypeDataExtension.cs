/*
 * Maps Azure connection type data onto local AutomationConnectionType entities. CreateEntity sets
 * the name, resource ID and trimmed cloud creation time, and then calls UpdateEntity for every
 * other field, so both paths share one mapping. UpdateEntity rebuilds the field definition list
 * from scratch and reads missing flags as false.
 */
using Azure.ResourceManager.Automation;

using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationConnectionTypeDataExtension
{
    public static AutomationConnectionType CreateEntity(this global::Azure.ResourceManager.Automation.AutomationConnectionTypeData source)
    {
        var entity = new AutomationConnectionType(source.Name)
        {
            ResourceId = source.Id.ToString(),
            CloudCreatedOn = source.CreatedOn?.TrimMilliseconds()
        };

        // This call sets ResourceId again and fills in the remaining fields.
        source.UpdateEntity(entity);

        return entity;
    }

    public static void UpdateEntity(this global::Azure.ResourceManager.Automation.AutomationConnectionTypeData source, AutomationConnectionType entity)
    {
        entity.ResourceId = source.Id.ToString();
        // A null IsGlobal is stored as false.
        entity.IsGlobal = source.IsGlobal ?? false;
        // Unlike connections, connection types are marked Synchronized straight away.
        entity.SyncStatus = SyncStatus.Synchronized;
        entity.Description = source.Description ?? string.Empty;
        entity.CloudLastModifiedOn = source.GetLastModifiedOn();

        // Clearing first means definitions removed in the cloud are dropped locally, and a type
        // with no definitions ends up with an empty list.
        entity.FieldDefinitions.Clear();

        foreach ((var key, var definition) in source.FieldDefinitions)
        {
            entity.FieldDefinitions.Add(new AutomationConnectionFieldDefinition(key)
            {
                IsEncrypted = definition.IsEncrypted ?? false,
                IsOptional = definition.IsOptional ?? false,
                TypeName = definition.FieldDefinitionType
            });
        }
    }
}
