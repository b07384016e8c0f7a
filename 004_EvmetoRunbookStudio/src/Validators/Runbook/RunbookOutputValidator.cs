/*
 * Requires a runbook output to name its type; the failure carries the output itself as its custom
 * state, so it can be traced back.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class RunbookOutputValidator : AbstractValidator<RunbookOutput>
    {
        public RunbookOutputValidator()
        {
            RuleFor(x => x.TypeName)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must specify a type name.");
        }
    }
}
