/*
 * Checks the credential add-or-update form: required name, user name and password, a name format
 * and length rule, a matching confirmation, name uniqueness and a description length cap. The
 * format and uniqueness rules run only once a name is entered, so an empty name reports just the
 * required-name message.
 */
using System;
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

internal class AddOrUpdateCredentialAssetValidator : AbstractValidator<AddOrUpdateAutomationCredentialViewModel>
{
    public const int MaxDescriptionLength = 512;

    public AddOrUpdateCredentialAssetValidator()
    {
        RuleFor(x => x.CredentialName)
            .NotEmpty()
            .WithMessage(ErrorMessages.CredentialNameRequired);

        // Names of 1 to 128 characters pass only if they contain none of < > * % & : \ ? . + / and
        // do not end in whitespace; for example, "prod.key" fails because of the dot.
        RuleFor(x => x.CredentialName)
            .Length(1, 128)
            .Matches(@"^[^\<\>\*\%\&\:\\\?\.\+\/]+(?<!\s)$")
            .When(x => x.CredentialName.IsNotNullOrEmpty())
            .WithMessage(ErrorMessages.InvalidAssetName);

        RuleFor(x => x.UserName)
            .NotEmpty()
            .WithMessage(ErrorMessages.UserNameRequired);

        RuleFor(x => x.Password)
            .Must(x => x != null && x.Length > 0)
              .WithMessage(ErrorMessages.PasswordRequired);

        // This rule targets the whole model because it compares two properties, and WithName files
        // its error under ConfirmPassword.
        RuleFor(x => x)
            .Must(IsPasswordConfirmed)
            .WithName("ConfirmPassword")
            .WithMessage(ErrorMessages.ConfirmPasswordRequired);

        // The rule only reads the model's uniqueness flag and does no lookup of its own.
        RuleFor(x => x)
            .Must(x => x.IsCredentialNameUnique)
            .WithName("CredentialName")
            .When(x => x.CredentialName.IsNotNullOrEmpty())
            .WithMessage(ErrorMessages.UniqueCredentialNameRequired);

        RuleFor(x => x.Description)
            .Must(x => x.Length <= MaxDescriptionLength)
            .When(x => x.Description.IsNotNullOrEmpty())
            .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
    }

    /// <summary>
    /// Both secure values are turned into plain strings and compared case-sensitively with the
    /// invariant culture.
    /// </summary>
    private static bool IsPasswordConfirmed(AddOrUpdateAutomationCredentialViewModel viewModel)
    {
        var password = viewModel.Password.ConvertToUnsecureString();
        var confirmPassword = viewModel.ConfirmPassword.ConvertToUnsecureString();
        return password.Equals(confirmPassword, StringComparison.InvariantCulture);
    }
}
