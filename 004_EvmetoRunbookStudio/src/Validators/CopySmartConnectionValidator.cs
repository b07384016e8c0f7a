/*
 * Validates copying a smart connection under a new name. It uses the same name, tenant and field
 * rules as adding, but has no connection-type check.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Runbook;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Validators
{
    public class CopySmartConnectionValidator : AbstractValidator<CopySmartConnectionViewModel>
    {
        public CopySmartConnectionValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(ErrorMessages.ConnectionNameRequired);

            // IsNameUnique is read from the view model rather than computed here. The rule is
            // skipped when Name is blank, so that case reports only the required error.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithName(nameof(CopySmartConnectionViewModel.Name))
                .WithMessage("The connection name must be unique.");

            // Length and pattern are checked only for non-blank names. The pattern bars characters
            // such as . / : and a trailing space.
            RuleFor(x => x.Name)
                .Length(1, 100)
                .Matches(@"^[^\<\>\*\%\&\:\\\?\.\+\/]+(?<!\s)$")
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);

            RuleFor(x => x.Tenant)
                .NotEmpty()
                .WithMessage("You must select a tenant.");

            RuleForEach(x => x.ConnectionFields)
                .SetValidator(new SmartConnectionFieldViewModelValidator());
        }
    }
}
