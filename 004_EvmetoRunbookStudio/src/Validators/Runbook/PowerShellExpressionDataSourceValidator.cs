/*
 * Rejects a PowerShell expression data source whose Expression is empty, with the same message the
 * parameterized activity visitor reports for that case.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class PowerShellExpressionDataSourceValidator : AbstractValidator<PowerShellExpressionDataSource>
    {
        public PowerShellExpressionDataSourceValidator()
        {
            RuleFor(x => x.Expression)
                .NotEmpty()
                .WithMessage("You must provide a PowerShell expression.");
        }
    }
}
