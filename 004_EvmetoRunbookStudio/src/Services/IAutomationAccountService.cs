using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Actions that apply to a whole automation account or one of its entities.
    /// </summary>
    public interface IAutomationAccountService
    {
        /// <summary>
        /// Deletes the specified runbook item from the automation account
        /// </summary>
        Task<Result> DeleteEntityAsync(AutomationEntity entity);

        /// <summary>
        /// Disables all schedules, runbooks, and webhooks in the specified account
        /// </summary>
        Task<Result> DisableAsync(AutomationAccount account);

        /// <summary>
        /// Enables all schedules, runbooks, and webhooks in the specified account
        /// </summary>
        Task<Result> EnableAsync(AutomationAccount account);

        /// <summary>
        /// Updates all license keys
        /// </summary>
        Task<Result> UpdateLicenseKeysAsync(AutomationAccount account);
    }
}
