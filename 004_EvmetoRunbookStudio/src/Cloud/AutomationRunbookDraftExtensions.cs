/*
 * Converts an Azure Automation runbook draft into the local draft entity of the same name, so the
 * Azure type is brought in under an alias and the local type is written out in full. CreateEntity
 * builds a new entity in one initializer, repeating the full UpdateEntity mapping instead of
 * calling it. UpdateEntity refreshes the timestamps and edit mode, and unless shallow is set, it
 * also replaces the output types and parameters.
 */
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using System.Linq;
using AutomationRunbookDraft = Azure.ResourceManager.Automation.Models.AutomationRunbookDraft;
namespace Evmeto.RunbookStudio.Cloud
{
    public static class AutomationRunbookDraftExtensions
    {
        public static Evmeto.RunbookStudio.Models.Automation.AutomationRunbookDraft CreateEntity(this AutomationRunbookDraft source)
        {
            return new Evmeto.RunbookStudio.Models.Automation.AutomationRunbookDraft()
            {
                CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds(),
                CloudCreatedOn = source.CreatedOn?.TrimMilliseconds(),
                IsInEditMode = source.IsInEditMode ?? false,
                OutputTypes = source.OutputTypes.ToList(),
                Parameters = source.Parameters.Select
                (
                    kv =>
                        new Evmeto.RunbookStudio.Shared.Models.RunbookParameterDefinition(kv.Key)
                        {
                            TypeName = kv.Value.RunbookParameterType,
                            IsRequired = kv.Value.IsMandatory ?? false,
                            DefaultValue = kv.Value.DefaultValue
                        }
                ).ToList()
            };
        }

        public static void UpdateEntity(this AutomationRunbookDraft source, Evmeto.RunbookStudio.Models.Automation.AutomationRunbookDraft entity, bool shallow = false)
        {
            entity.CloudLastModifiedOn = source.LastModifiedOn?.TrimMilliseconds();
            entity.CloudCreatedOn = source.CreatedOn?.TrimMilliseconds();
            entity.IsInEditMode = source.IsInEditMode ?? false;

            // A shallow update keeps the entity's current output types and parameters.
            if (shallow)
            {
                return;
            }

            entity.OutputTypes = source.OutputTypes.ToList();

            // Builds a new list each time. Each definition takes its name from the dictionary key,
            // and a parameter whose IsMandatory is null is marked not required.
            entity.Parameters = source.Parameters.Select
            (
                kv =>
                    new Evmeto.RunbookStudio.Shared.Models.RunbookParameterDefinition(kv.Key)
                    {
                        TypeName = kv.Value.RunbookParameterType,
                        IsRequired = kv.Value.IsMandatory ?? false,
                        DefaultValue = kv.Value.DefaultValue
                    }
            ).ToList();
        }
    }
}
