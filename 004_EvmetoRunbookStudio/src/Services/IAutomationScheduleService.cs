using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Schedule assets of automation accounts, held as a keyed change stream.
    /// </summary>
    public interface IAutomationScheduleService
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationSchedule items
        /// </summary>
        IObservable<IChangeSet<AutomationSchedule, string>> Connect(Func<AutomationSchedule, bool> predicate);

        /// <summary>
        /// Creates a new schedule or updates an existing schedule from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationSchedule schedule);

        /// <summary>
        /// Deletes a schedule from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationSchedule schedule);
        
        /// <summary>
        /// Syncs the schedule with the online version, to download the schedule value.
        /// </summary>
        Task<Result> DownloadAsync(AutomationSchedule schedule);
        /// <summary>
        /// Returns null when the account has no schedule with this name.
        /// </summary>
        AutomationSchedule? FindScheduleByName(AutomationAccount account, string scheduleName);

        /// <summary>
        /// Returns whether the specified schedule name is unique to the automation account
        /// </summary>
        bool IsScheduleNameUnique(AutomationAccount account, string name);
        
        /// <summary>
        /// Updates the schedule with the specified values
        /// </summary>
        Task<Result> UpdateAsync(AutomationSchedule schedule, object values);
    }
}
