using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Variable assets of automation accounts, held as a keyed change stream.
    /// </summary>
    public interface IAutomationVariableService
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationVariable items
        /// </summary>
        IObservable<IChangeSet<AutomationVariable, string>> Connect(AutomationAccount account);
        
        /// <summary>
        /// Get an observable of AutomationVariable items
        /// </summary>
        IObservable<IChangeSet<AutomationVariable, string>> Connect(Func<AutomationVariable, bool>? predicate = null);

        /// <summary>
        /// Creates a new variable or updates an existing variable from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationVariable variable);

        /// <summary>
        /// Deletes a variable from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationVariable variable);
        
        /// <summary>
        /// Syncs the variable with the online version, to download the variable value.
        /// </summary>
        Task<Result> DownloadAsync(AutomationVariable variable);

        /// <summary>
        /// Callback for parameter view models to use to look up variables based on name.
        /// </summary>
        AutomationVariable? FindVariableByName(AutomationAccount account, string name);

        /// <summary>
        /// Returns whether the specified variable name is unique to the automation account
        /// </summary>
        bool IsVariableNameUnique(AutomationAccount account, string name);
    }
}
