/*
 * Translates runbook data read from Azure Automation into the local AutomationRunbook entity.
 * CreateEntity sets the fields fixed at creation and then runs a full UpdateEntity, so a new
 * entity starts out Synchronized. The two conflict helpers only flag a clash and stamp the cloud's
 * modifier and time.
 */
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using System.Linq;

namespace Evmeto.RunbookStudio.Cloud
{
    public static class AutomationRunbookDataExtensions
    {
        public static AutomationRunbook CreateEntity(this AutomationRunbookData source, AutomationAccount account)
        {
            // Name, account id, location, resource id, creation time and runbook type are set only
            // here; UpdateEntity never rewrites them.
            var result = new AutomationRunbook(source.Name)
            {
                AccountId = account.Id,
                Location = account.Location,
                ResourceId = source.Id.ToString(),
                CloudCreatedOn = source.CreatedOn?.TrimMilliseconds(),
                RunbookType = source.GetRunbookType()
            };
            // Runs the full, non-shallow update, which fills state, description, output types,
            // tags and parameters and sets SyncStatus to Synchronized.
            source.UpdateEntity(result);
            return result;
        }

        public static void DeleteConflict(this AutomationRunbookData source, AutomationRunbook entity)
        {
            // Only status, modifier and cloud timestamp change; the entity's description, tags and
            // parameters are left as they were.
            entity.SyncStatus = Models.Automation.SyncStatus.DeletedOnPremConflict;
            entity.LastModifiedBy = source.LastModifiedBy ?? string.Empty;
            entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
        }

        public static void UpdateConflict(this AutomationRunbookData source, AutomationRunbook entity)
        {
            entity.SyncStatus = Models.Automation.SyncStatus.UpdateConflict;
            entity.LastModifiedBy = source.LastModifiedBy ?? string.Empty;
            entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
        }

        public static void UpdateEntity(this AutomationRunbookData source, AutomationRunbook entity, bool shallow = false)
        {
            // Clears any earlier message and marks the entity Synchronized even when shallow is
            // set. A null description or modifier becomes an empty string, while a null
            // LastModifiedOn leaves CloudLastModifiedOn null.
            entity.StatusMessage = string.Empty;
            entity.State = source.GetRunbookState();
            entity.SyncStatus = Models.Automation.SyncStatus.Synchronized;
            entity.Description = source.Description ?? string.Empty;
            entity.LastModifiedBy = source.LastModifiedBy ?? string.Empty;
            entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();

            // A shallow update stops here and keeps the existing output types, tags and
            // parameters.
            if (shallow)
            {
                return;
            }

            entity.OutputTypes = source.OutputTypes.ToList();
            entity.Tags = source.Tags.ToDictionary(kv => kv.Key, kv => kv.Value);
            entity.Parameters = source.Parameters.Select
            (
                kv =>
                    new RunbookParameterDefinition(kv.Key)
                    {
                        TypeName = kv.Value.RunbookParameterType,
                        IsRequired = kv.Value.IsMandatory ?? false,
                        DefaultValue = kv.Value.DefaultValue
                    }
            )
                .ToList();
        }
    }
}
