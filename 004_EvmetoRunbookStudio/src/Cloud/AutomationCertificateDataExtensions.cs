/*
 * Copies Azure certificate data onto local certificate entities. CreateEntity builds a new entity
 * for an account and then runs UpdateEntity, which stamps the sync status, description and
 * modification times.
 */
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Cloud;

public static class AutomationCertificateDataExtensions
{
    public static AutomationCertificate CreateEntity(
        this AutomationCertificateData source,
        AutomationAccount account)
    {
        var entity = new AutomationCertificate(source.Name)
        {
            AccountId = account.Id,
            ResourceId = source.Id.ToString() ?? string.Empty,
            ExpiryTime = source.ExpireOn,
            IsExportable = source.IsExportable ?? false,
            Thumbprint = source.ThumbprintString,
            CloudCreatedOn = source.CreatedOn?.TrimMilliseconds()
        };

        // The initializer leaves description, status and modification times unset; UpdateEntity
        // fills them.
        source.UpdateEntity(entity);
        return entity;
    }

    public static void UpdateEntity(this AutomationCertificateData source, AutomationCertificate entity)
    {
        // Any earlier error message is cleared and the status set to Synchronized, because
        // reaching this point means the sync succeeded.
        entity.StatusMessage = string.Empty;
        entity.ResourceId = source.Id.ToString() ?? string.Empty;
        entity.SyncStatus = SyncStatus.Synchronized;
        entity.Description = source.Description ?? string.Empty;
        entity.ExpiryTime = source.ExpireOn;
        entity.IsExportable = source.IsExportable ?? false;
        entity.Thumbprint = source.ThumbprintString;
        entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
        // This is the local sync time, unlike CloudLastModifiedOn below, which comes from Azure.
        entity.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();
        // Stays null when Azure reports no modification time.
        entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
    }
}
