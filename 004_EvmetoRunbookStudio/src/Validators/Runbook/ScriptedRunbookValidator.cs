/*
 * Checks that a scripted runbook has a name and that the name passes IsValidRunbookName, reporting
 * both problems as errors with the runbook as state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class ScriptedRunbookValidator : AbstractValidator<IScriptedRunbook>
    {
        public ScriptedRunbookValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.RunbookNameIsRequired);

            RuleFor(x => x.Name)
                .Must(x => x.IsValidRunbookName())
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithSeverity(Severity.Error)
                .WithState(x => x)
                .WithMessage(ErrorMessages.InvalidRunbookName);
        }
    }
}
