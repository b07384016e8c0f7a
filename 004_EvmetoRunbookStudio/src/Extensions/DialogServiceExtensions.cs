/*
 * Wraps IDialogService.ShowYesOrNo in named confirmation prompts for deleting or replacing
 * automation assets. Each prompt formats a CommonStrings resource with the asset name or names,
 * shows it, and reports true only when the user picked Yes. These helpers keep the message wording
 * and the answer check in one place, so callers only branch on a bool.
 */
using System.Windows;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class DialogServiceExtensions
    {

        /// <summary>
        /// A null name formats as an empty string. Any result other than MessageBoxResult.Yes,
        /// including No or a closed dialog, counts as a refusal.
        /// </summary>
        public static bool ConfirmDeleteAutomationCertificate(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationCertificate, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        public static bool ConfirmDeleteAutomationConnection(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationConnection, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        public static bool ConfirmDeleteAutomationCredential(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationCredential, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        public static bool ConfirmDeleteAutomationSchedule(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationSchedule, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        public static bool ConfirmDeleteAutomationVariable(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationVariable, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        public static bool ConfirmDeleteAutomationRunbook(this IDialogService service, string name)
        {
            var message = string.Format(CommonStrings.ConfirmDeleteAutomationRunbook, name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// The account name fills placeholder {0} and the credential name fills {1}, so the
        /// resource text must use that order.
        /// </summary>
        public static bool ConfirmReplaceCredential(this IDialogService service,
                                                    AutomationAccount account,
                                                    AutomationCredential credential)
        {
            var message = string.Format(CommonStrings.ConfirmReplaceCredential, account.Name, credential.Name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Placeholders follow the same order as the credential version: account name first,
        /// runbook name second.
        /// </summary>
        public static bool ConfirmReplaceRunbook(this IDialogService service,
                                                 AutomationAccount account,
                                                 AutomationRunbook runbook)
        {
            var message = string.Format(CommonStrings.ConfirmReplaceRunbook, account.Name, runbook.Name);
            var result = service.ShowYesOrNo(message);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Shows the resource text as is, without string.Format, so it takes no arguments.
        /// </summary>
        public static bool ConfirmUpdateCredentialPassword(this IDialogService service)
        {
            return service.ShowYesOrNo(CommonStrings.ConfirmEnterCredentialPassword) == MessageBoxResult.Yes;
        }
    }
}
