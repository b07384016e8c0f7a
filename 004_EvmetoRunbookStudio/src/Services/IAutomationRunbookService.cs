using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Runbooks of automation accounts, together with their drafts, publishing and jobs.
    /// </summary>
    public interface IAutomationRunbookService
    {
        /// <summary>
        /// Get an observable of AutomationRunbook items
        /// </summary>
        IObservable<IChangeSet<AutomationRunbook, string>> Connect(Func<AutomationRunbook, bool> predicate);

        /// <summary>
        /// Deletes a runbook from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationRunbook runbook);

        /// <summary>
        /// Find a runbook by name. If 'includeDraft' is true, and the runbook does not exist when a 
        /// draft does exist, return the composite AutomationRunbook object.
        /// </summary>
        AutomationRunbook? FindByName(AutomationAccount account, string runbookName, bool includeDraft = false, bool ignoreAutoInclude = false);

        /// <summary>
        /// Find a runbook by name. If 'includeDraft' is true, and the runbook does not exist when a 
        /// draft does exist, return the composite AutomationRunbook object.
        /// </summary>
        Task<AutomationRunbook?> FindByNameAsync(AutomationAccount account, string runbookName, bool includeDraft = false, bool ignoreAutoInclude = false);

        /// <summary>
        /// List hybrid worker groups.
        /// </summary>
        IReadOnlyList<string> ListHosts(AutomationRunbook runbook);

        /// <summary>
        /// List all runbooks for the specified account
        /// </summary>
        IReadOnlyList<AutomationRunbook> ListRunbooks(AutomationAccount account);

        /// <summary>
        /// Publishes a draft of the specified runbook
        /// </summary>
        Task<Result> PublishAsync(AutomationRunbook runbook);

        /// <summary>
        /// Starts a runbook with the specified settings.
        /// </summary>
        Task<Result<AutomationRunbookJob>> StartRunbookAsync(AutomationRunbook runbook, string? runOn, IDictionary<string, string> parameters, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads a draft of the specified runbook
        /// </summary>
        Task<Result> UploadDraftAsync(AutomationRunbook runbook);
        
        /// <summary>
        /// Updates an existing runbook with the specified values.
        /// </summary>
        Task<Result> UpdateAsync(AutomationRunbook runbook);
    }
}
