/*
 * Rejects a variable asset data source that has no variable name, using a fixed English message
 * rather than a resource string.
 */
using FluentValidation;
using FluentValidation.Results;

using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class VariableAssetDataSourceValidator : AbstractValidator<VariableAssetDataSource>
    {
        public VariableAssetDataSourceValidator() : base()
        {
            RuleFor(x => x.VariableName)
                .NotEmpty()
                .WithMessage("You must specify a variable asset.");
        }
    }
}
