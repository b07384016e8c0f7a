using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
///     Represents the extensions for the <see cref="AutomationAccountData" /> class.
/// </summary>
public static class AutomationAccountDataExtensions
{
    /// <summary>
    ///     Converts the source data into a new <see cref="AutomationAccount" /> entity.
    /// </summary>
    /// <param name="source"> The source data containing the raw input. </param>
    /// <returns> The created entity. </returns>
    public static AutomationAccount CreateEntity(this AutomationAccountData source) =>
        new(source.Id.Name)
        {
            IsDisabled = true,
            ResourceId = source.Id.ToString(),
            Location = source.Location.DisplayName ?? string.Empty,
            ResourceGroupName = source.Id.ResourceGroupName ?? string.Empty,
            CloudLastModifiedTime = source.LastModifiedOn?.TrimMilliseconds(),
            CloudCreationTime = source.CreatedOn?.TrimMilliseconds()
        };

    /// <summary>
    ///     Updates the properties and attributes of an entity with the data from the source data.
    /// </summary>
    /// <param name="source"> The source data used to update the entity. </param>
    /// <param name="entity"> The entity to be updated. </param>
    public static void UpdateEntity(this AutomationAccountData source, AutomationAccount entity)
    {
        entity.Location = source.Location.DisplayName ?? string.Empty;
        // Updated accounts are marked Synchronized, as updated subscriptions are.
        // Name, resource group and creation time keep their first stored values.
        entity.SyncStatus = SyncStatus.Synchronized;

        // Uses the same TrimMilliseconds step as CreateEntity so both paths store the time alike;
        // a null time stays null.
        entity.CloudLastModifiedTime = source.LastModifiedOn?.TrimMilliseconds();
    }
}
