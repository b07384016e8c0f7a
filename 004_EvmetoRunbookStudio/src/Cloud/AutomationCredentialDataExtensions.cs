/*
 * Maps Azure credential data onto local credential entities, for both new and existing rows.
 */
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using System;

namespace Evmeto.RunbookStudio.Cloud
{
    public static class AutomationCredentialDataExtensions
    {
        public static AutomationCredential CreateEntity(this AutomationCredentialData source)
        {
            var entity = new AutomationCredential(source.Name)
            {
                CloudCreatedOn = source.CreatedOn?.TrimMilliseconds(),
                ResourceId = source.Id.ToString()
            };

            // The initializer already sets the created time and resource ID, and UpdateEntity sets
            // them again along with every other field.
            UpdateEntity(source, entity);

            return entity;
        }

        /// <summary>
        /// Marks the entity synchronized and clears its status message. A null user name or
        /// description becomes an empty string. LastModifiedOn records the local time of this copy,
        /// while the cloud's own time goes to CloudLastModifiedOn.
        /// </summary>
        public static void UpdateEntity(this AutomationCredentialData source, AutomationCredential entity)
        {
            entity.StatusMessage = string.Empty;
            entity.ResourceId = source.Id.ToString();
            entity.SyncStatus = SyncStatus.Synchronized;

            // Write to the local source
            entity.UserName = source.UserName ?? string.Empty;
            entity.Description = source.Description ?? string.Empty;
            entity.LastModifiedOn = DateTimeOffset.UtcNow.TrimMilliseconds();

            entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
            entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
        }
    }
}
