/*
 * Requires a file path for tenant import. NotEmpty rejects null, empty and whitespace-only paths.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class ImportTenantsValidator : AbstractValidator<ImportTenantsViewModel>
    {
        public ImportTenantsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage(ErrorMessages.ImportTenantsImportFileIsRequired);
        }
    }
}
