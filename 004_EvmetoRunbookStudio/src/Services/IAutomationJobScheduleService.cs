using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Job schedule operations tied to a runbook, together with the schedule and worker-group lookups a
/// job schedule needs.
/// </summary>
public interface IAutomationJobScheduleService {
    /// <summary>
    /// Emits the connection state whenever it changes
    /// </summary>
    IObservable<bool> ConnectionStateChanged { get; }

    /// <summary>
    /// Emits only the job schedules attached to the given runbook.
    /// </summary>
    IObservable<IChangeSet<AutomationJobSchedule, string>> Connect(AutomationRunbook runbook);

    /// <summary>
    /// Creates a new job schedule or updates an existing one
    /// </summary>
    /// <param name="jobSchedule">The job schedule to create or update</param>
    /// <returns>Success or failure result with operation details</returns>
    Task<Result> CreateOrUpdateAsync(AutomationJobSchedule jobSchedule);

    /// <summary>
    /// Deletes the specified automation job schedule both locally and from Azure Automation
    /// </summary>
    /// <param name="jobSchedule">The job schedule to delete</param>
    /// <returns>Success or failure result with operation details</returns>
    Task<Result> DeleteAsync(AutomationJobSchedule jobSchedule);

    /// <summary>
    /// Finds an automation schedule by name within the specified account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="scheduleName">The name of the schedule to find</param>
    /// <returns>The matching <see cref="AutomationSchedule"/> or null if not found</returns>
    AutomationSchedule? FindSchedule(AutomationAccount account, string scheduleName);

    /// <summary>
    /// The list of available hybrid worker groups
    /// </summary>
    /// <param name="account">The automation account the job schedules are for</param>
    /// <returns>The list of known hybrid worker groups</returns>
    IReadOnlyList<string> ListHosts(AutomationAccount account);

    /// <summary>
    /// The list of schedules
    /// </summary>
    /// <param name="account">The automation account the job schedules are for</param>
    /// <returns>The list of known existing schedules</returns>
    IReadOnlyList<AutomationSchedule> ListSchedules(AutomationAccount account);

    /// <summary>
    /// Finds an automation schedule by name within the specified account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="scheduleName">The name of the schedule to find</param>
    /// <returns>The matching <see cref="AutomationSchedule"/></returns>
    /// <exception cref="ResourceNotFoundException">When the schedule is not found</exception>
    AutomationSchedule GetSchedule(AutomationAccount account, string scheduleName) {
        // This default implementation turns a missing schedule into an exception. Callers that can
        // handle absence should call FindSchedule and check for null instead.
        return FindSchedule(account, scheduleName) ?? throw new ResourceNotFoundException("Cound not find automation schedule with name " + scheduleName);
    }
}
