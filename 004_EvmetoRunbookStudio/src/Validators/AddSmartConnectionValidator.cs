/*
 * Validates the form for adding a smart connection. It checks that the name is present, unique and
 * uses allowed characters, that a tenant is selected and a connection type is set, and runs
 * SmartConnectionFieldViewModelValidator on every entry of ConnectionFields.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Runbook;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public class AddSmartConnectionValidator : AbstractValidator<AddSmartConnectionViewModel>
    {
        public AddSmartConnectionValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(ErrorMessages.ConnectionNameRequired);

            // Uniqueness is read from the view model's own IsNameUnique flag. The rule is skipped
            // for a blank name, so that case shows only the required message.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithName(nameof(AddSmartConnectionViewModel.Name))
                .WithMessage("The connection name must be unique within the selected tenant.");

            // Allows 1 to 100 characters, none of < > * % & : \ ? . + /, and no trailing
            // whitespace: "Prod Db" passes, while "Prod.Db" and "Prod " fail.
            RuleFor(x => x.Name)
                .Length(1, 100)
                .Matches(@"^[^\<\>\*\%\&\:\\\?\.\+\/]+(?<!\s)$")
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);

            RuleFor(x => x.Tenant)
                .NotEmpty()
                .WithMessage("You must select a tenant.");

            RuleFor(x => x.ConnectionType)
                .NotNull()
                .WithMessage("You must specify a connection type.");

            RuleForEach(x => x.ConnectionFields)
                .SetValidator(new SmartConnectionFieldViewModelValidator());
        }
    }
}
