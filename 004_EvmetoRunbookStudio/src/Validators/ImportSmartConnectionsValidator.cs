/*
 * Checks a smart-connection import request. A file path must be given, and the password must be
 * non-null with a nonzero length; each rule reports its own message.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public class ImportSmartConnectionsValidator : AbstractValidator<ImportSmartConnectionsViewModel>
    {
        public ImportSmartConnectionsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage("You must specify a file path.");

            RuleFor(x => x.Password)
                .Must(x => x is { Length: not 0 })
                .WithMessage("You must specify a password to import this file.");
        }
    }
}
