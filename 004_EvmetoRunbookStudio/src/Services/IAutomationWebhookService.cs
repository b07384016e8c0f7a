using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Webhooks, which are listed and named per runbook rather than per account.
    /// </summary>
    public interface IAutomationWebhookService 
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationWebhook items
        /// </summary>
        IObservable<IChangeSet<AutomationWebhook, string>> Connect(AutomationRunbook runbook);

        /// <summary>
        /// Creates a new webhook or updates an existing webhook from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationWebhook webhook);

        /// <summary>
        /// Deletes a webhook from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationWebhook webhook);
        
        /// <summary>
        /// Generates a webhook URL
        /// </summary>
        Task<Result<Uri>> GetWebhookUriAsync(AutomationAccount account);

        /// <summary>
        /// Returns whether the specified webhook name is unique to the automation account
        /// </summary>
        bool IsWebhookNameUnique(AutomationRunbook runbook, string name);
        
        /// <summary>
        /// List hybrid worker groups.
        /// </summary>
        IReadOnlyList<string> ListsHosts(AutomationRunbook runbook);
    }
}
