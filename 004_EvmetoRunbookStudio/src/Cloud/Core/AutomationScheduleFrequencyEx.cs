/*
 * Maps the Azure SDK schedule frequency onto the local ScheduleFrequency enum, and throws
 * AzureIntegrationException for a missing or unsupported value.
 */
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud.Core;

public static class AutomationScheduleFrequencyEx
{
    /// <summary>
    /// The Azure values are static values rather than constants, so they are compared in guards. A
    /// null source fails every guard and reaches the null arm; any other unmapped value reaches the
    /// last arm.
    /// </summary>
    public static ScheduleFrequency ConvertToLocal(this AutomationScheduleFrequency? source) =>
        source switch
        {
            _ when source == AutomationScheduleFrequency.Minute => ScheduleFrequency.Minute,
            _ when source == AutomationScheduleFrequency.Hour => ScheduleFrequency.Hour,
            _ when source == AutomationScheduleFrequency.Day => ScheduleFrequency.Day,
            _ when source == AutomationScheduleFrequency.Week => ScheduleFrequency.Week,
            _ when source == AutomationScheduleFrequency.Month => ScheduleFrequency.Month,
            _ when source == AutomationScheduleFrequency.OneTime => ScheduleFrequency.OneTime,
            null => throw new AzureIntegrationException("Automation schedule frequency is undefined."),
            _ => throw new AzureIntegrationException($"Automation schedule frequency '{source}' is not supported.")
        }; 
}
