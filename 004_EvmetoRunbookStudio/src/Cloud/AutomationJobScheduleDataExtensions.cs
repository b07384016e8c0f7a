/*
 * Converts Azure Automation job-schedule data into the local AutomationJobSchedule model, either
 * building a new entity or refreshing an existing one; creation reuses the update path, and both
 * leave the entity marked Synchronized.
 */
using System;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Models.Automation;
using System.Linq;

namespace Evmeto.RunbookStudio.Cloud
{
    public static class AutomationJobScheduleDataExtensions
    {
        public static AutomationJobSchedule CreateEntity(this AutomationJobScheduleData source)
        {
            // A missing JobScheduleId becomes Guid.Empty and null parameter values become empty
            // strings.
            var entity = new AutomationJobSchedule(source.ScheduleName)
            {
                SyncStatus = SyncStatus.Synchronized,
                ResourceId = source.Id.ToString(),
                JobScheduleId = source.JobScheduleId ?? Guid.Empty,
                RunbookName = source.RunbookName,
                Parameters = source.Parameters.ToDictionary(kv => kv.Key, kv => kv.Value ?? string.Empty),
                CloudCreatedOn = source.GetCreatedOn()
            };

            // Sets RunOn, StatusMessage and CloudLastModifiedOn, which the initializer leaves out.
            source.UpdateEntity(entity);

            return entity;
        }

        public static void UpdateEntity(this AutomationJobScheduleData source, AutomationJobSchedule entity)
        {
            // Clears any previous status text whenever cloud data is applied.
            entity.StatusMessage = string.Empty;
            entity.ScheduleName = source.ScheduleName;
            entity.RunOn = source.RunOn ?? string.Empty;

            entity.CloudLastModifiedOn = source.GetLastModifiedOn();
            entity.SyncStatus = SyncStatus.Synchronized;
        }
    }
}
