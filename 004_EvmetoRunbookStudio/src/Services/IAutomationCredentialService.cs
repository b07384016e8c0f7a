using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Credential assets of automation accounts, held as a keyed change stream.
    /// </summary>
    public interface IAutomationCredentialService
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationCredential items
        /// </summary>
        IObservable<IChangeSet<AutomationCredential, string>> Connect(AutomationAccount account);
        
        /// <summary>
        /// Get an observable of AutomationCredential items
        /// </summary>
        IObservable<IChangeSet<AutomationCredential, string>> Connect(Func<AutomationCredential, bool>? predicate = null);

        /// <summary>
        /// Creates a new credential or updates an existing credential from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationCredential credential);

        /// <summary>
        /// Deletes a credential from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationCredential credential);
        
        /// <summary>
        /// Looks up the values of a credential. As this requires agent coms, 
        /// this is a background task and the result is returned asynchronously.
        /// </summary>
        Task<Result> DownloadAsync(AutomationCredential credential);
        /// <summary>
        /// Returns null when the account has no credential with this name.
        /// </summary>
        AutomationCredential? FindByName(AutomationAccount account, string name);

        /// <summary>
        /// Returns whether the specified credential name is unique to the automation account
        /// </summary>
        bool IsCredentialNameUnique(AutomationAccount account, string name);
    }
}
