/*
 * Base validator for uploading a runbook to the active automation account. It checks the runbook's
 * name against the account's existing runbooks through the Azure service, and asks the license
 * service whether the upload is allowed. Derived validators add their type-specific rules on top
 * of these three.
 */
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public abstract class UploadRunbookValidator<TRunbook> : AbstractValidator<TRunbook>
        where TRunbook : IRunbook
    {
        private readonly IAzureService _azureService;

        protected UploadRunbookValidator(IAzureService azureService, ILicenseService licenseService)
        {
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            // Runs only when a name is set. It fails when a runbook of that name already exists
            // with a different runbook type.
            RuleFor(x => x)
               .Must(x => NotReplaceRunbookWithDifferentType(x))
               .When(x => x.Name.IsNotNullOrEmpty(), ApplyConditionTo.AllValidators)
               .WithSeverity(Severity.Error)
               .WithState(_ => "Runbook")
               .WithMessage(x => ErrorMessages.InvalidRunbookTypeError.FormatWith(x.Name));

            // Rejects a name that differs only in letter case from an existing runbook.
            RuleFor(x => x.Name)
               .Must(NotChangeRunbookNameCase)
               .When(x => x.Name.IsNotNullOrEmpty(), ApplyConditionTo.AllValidators)
               .WithState(_ => "Runbook")
               .WithMessage(x => ErrorMessages.UniqueNameRequired);

            // Unlike the two rules above, this rule has no name condition, so the license check
            // runs even when the name is empty.
            RuleFor(x => x.Name)
               .Must(licenseService.IsRunbookUploadAllowed)
               .WithSeverity(Severity.Error)
               .WithState(_ => "Runbook")
               .WithMessage(x => ErrorMessages.StarterLicenseLimitExceeded);
        }

        /// <summary>
        /// Exposes the account the Azure service currently treats as active, for use by derived
        /// validators.
        /// </summary>
        protected AutomationAccount AutomationAccount => _azureService.ActiveAutomationAccount;

        private bool NotChangeRunbookNameCase(string? name)
        {
            if (name.IsNullOrEmpty())
            {
                return true;
            }

            // Every existing runbook is scanned on each validation. For example, with "Backup"
            // already present, "backup" fails, "Backup" passes as a same-name replacement, and
            // "Restore" passes.
            foreach (AutomationRunbook runbook in _azureService.GetAllRunbooks())
            {
                bool isMatch = runbook.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
                bool isCaseMatch = string.Equals(runbook.Name, name, StringComparison.Ordinal);

                if (isMatch && !isCaseMatch)
                {
                    return false;
                }
            }

            return true;
        }

        private bool NotReplaceRunbookWithDifferentType(IRunbook runbook)
        {
            if (runbook.Name.IsNullOrEmpty())
            {
                return true;
            }

            AutomationRunbook? existingRunbook = _azureService.FindRunbookByName(runbook.Name);

            // A name with no existing runbook counts as a new upload and passes.
            return existingRunbook is null || existingRunbook.RunbookType == runbook.RunbookType;
        }
    }
}
