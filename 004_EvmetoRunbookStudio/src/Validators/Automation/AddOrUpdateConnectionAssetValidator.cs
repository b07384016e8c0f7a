/*
 * Validates the form model for adding or editing an automation connection asset, reporting each
 * problem against a property name so the UI can show it beside that field. Several rules report
 * under "ConnectionType" so that model-supplied errors and license problems appear at the type
 * selector. Each entry in the connection's field list is checked by its own validator.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation
{
    public class AddOrUpdateConnectionAssetValidator : AbstractValidator<AddOrUpdateAutomationConnectionViewModel>
    {
        public const int MaxDescriptionLength = 512;
        public AddOrUpdateConnectionAssetValidator()
        {
            RuleFor(x => x.ConnectionName)
                .NotEmpty()
                .WithMessage(Evmeto.RunbookStudio.Resources.ErrorMessages.ConnectionNameRequired);

            // The format check runs only for a non-empty name, so a blank name gets just the
            // required message. The pattern rejects any of < > * % & : \ ? . + / and a trailing
            // whitespace character.
            RuleFor(x => x.ConnectionName)
                .Length(1, 128)
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
                .WithMessage(Evmeto.RunbookStudio.Resources.ErrorMessages.InvalidAssetName)
                .When(x => x.ConnectionName.IsNotNullOrEmpty());

            // The rule takes the whole model because uniqueness is not worked out here but read
            // from the model's IsNameUnique flag.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.ConnectionName.IsNotNullOrEmpty())
                .OverridePropertyName("ConnectionName")
                .WithMessage(Evmeto.RunbookStudio.Resources.ErrorMessages.ConnectionNameMustBeUnique);

            RuleFor(x => x.ConnectionType)
                .NotNull()
                .WithName("ConnectionType")
                .WithMessage(Evmeto.RunbookStudio.Resources.ErrorMessages.ConnectionTypeRequired);

            // Any text already in the model's ErrorMessage fails validation and is shown as the
            // connection type's error, word for word.
            RuleFor(x => x.ErrorMessage)
                .Must(x => x.IsNullOrEmpty())
                .OverridePropertyName("ConnectionType")
                .WithMessage(x => x.ErrorMessage);

            // The two license rules split on IsModuleLoaded: a loaded module with no key gets a
            // missing-license message, and an unloaded one gets an install message.
            RuleFor(x => x.LicenseKey)
                .NotEmpty()
                .When(x => x.ConnectionType != null && x is { IsLicenseRequired: true, IsModuleLoaded: true })
                .OverridePropertyName("ConnectionType")
                .WithMessage(x => $"Could not find a valid license for '{x.ConnectionType.Name}' and the Automation Account '{x.ConnectionType.Account.Name}'. Please contact info@vendor.example for assistance.");

            RuleFor(x => x.LicenseKey)
                .NotEmpty()
                .When(x => x.ConnectionType != null && x.IsLicenseRequired && !x.IsModuleLoaded)
                .OverridePropertyName("ConnectionType")
                .WithMessage(x => $"You must install the PowerShell module '{x.ConnectionType}' and ensure that you have a valid license. Please contact info@vendor.example for assistance.");

            // The limit is inclusive, so a 512-character description passes and a 513-character
            // one fails.
            RuleFor(x => x.Description)
                .Must(x => x.Length <= MaxDescriptionLength)
                .When(x => x.Description.IsNotNullOrEmpty())
                .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");

            // Each connection field is checked by its own validator, and its failures are added to
            // this model's result.
            RuleForEach(x => x.ConnectionFields)
                .SetValidator(new ConnectionFieldViewModelValidator());
        }
    }
}
