/*
 * Validates exporting smart connections to a password-protected file. It requires a path, a tenant
 * unless all connections are exported, and a non-empty password that matches its confirmation.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public class ExportSmartConnectionsValidator : AbstractValidator<ExportSmartConnectionsViewModel>
    {
        public ExportSmartConnectionsValidator()
        {
            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage("You must specify a file path.");

            // Exporting all connections makes the tenant optional.
            RuleFor(x => x.Tenant)
                .NotEmpty()
                .When(x => !x.ExportAllConnections)
                .WithMessage("You must select a tenant.");

            RuleFor(x => x.Password)
                .Must(x => x is { Length: not 0 })
                .WithMessage("You must specify a password to protect the file.");

            // The rule runs on the whole model so it can see both passwords, and
            // OverridePropertyName reports a mismatch against ConfirmPassword.
            RuleFor(x => x)
                .Must(ConfirmPassword)
                .OverridePropertyName("ConfirmPassword")
                .WithMessage("The passwords must match.");
        }

        /// <summary>
        /// Two null passwords compare equal and pass here, but the Password rule still rejects that
        /// case.
        /// </summary>
        private static bool ConfirmPassword(ExportSmartConnectionsViewModel viewModel)
        {
            return viewModel.Password?.ConvertToUnsecureString() == viewModel.ConfirmPassword?.ConvertToUnsecureString();
        }
    }
}
