/*
 * Requires a runbook parameter data source to have a parameter name selected, and fails with one
 * fixed message when ParameterName is empty.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class RunbookParameterDataSourceValidator : AbstractValidator<RunbookParameterDataSource>
    {
        public RunbookParameterDataSourceValidator()
        {
            RuleFor(x => x.ParameterName)
                .NotEmpty()
                .WithMessage("You must select a runbook parameter.");
        }
    }
}
