/*
 * Validates a request to start a runbook job: each parameter must pass
 * RunbookJobParameterValidator, and a run target must be chosen in RunOn.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

public sealed class StartRunbookJobValidator : AbstractValidator<StartRunbookJobViewModel>
{
    public StartRunbookJobValidator()
    {
        RuleForEach(x => x.Parameters).SetValidator(new RunbookJobParameterValidator());

        RuleFor(x => x.RunOn).NotEmpty()
            .WithMessage("You must select where to run the job.");
    }
}
