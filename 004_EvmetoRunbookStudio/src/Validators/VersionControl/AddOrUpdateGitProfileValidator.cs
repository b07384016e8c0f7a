/*
 * Validates the git profile form: profile name, email and name are required, a non-empty email
 * must be well formed, and, when Profile is null, the profile name must not already resolve
 * through Lookup.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Validators.VersionControl;

/// <summary>
/// Validator for the <see cref="AddOrUpdateGitProfileViewModel"/>
/// </summary>
public sealed class AddOrUpdateGitProfileValidator : AbstractValidator<AddOrUpdateGitProfileViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AddOrUpdateGitProfileValidator"/> class.
    /// </summary>
    public AddOrUpdateGitProfileValidator()
    {
        RuleFor(x => x.ProfileName).NotEmpty()
            .WithMessage("You must provide a profile name.");

        RuleFor(x => x.Email).NotEmpty()
            .WithMessage("You muse provide a valid email.");

        // The condition applies to this validator alone, so a blank email gets only the NotEmpty
        // message above.
        RuleFor(x => x.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible)
            .When(x => x.Email.IsNotNullOrEmpty(), ApplyConditionTo.CurrentValidator);

        RuleFor(x => x.Name).NotEmpty()
            .WithMessage("You must provide a valid name.");

        // The whole model is checked so Lookup can be called, and OverridePropertyName reports the
        // failure under ProfileName.
        RuleFor(x => x)
            .Must(vm => !vm.Lookup(vm.ProfileName).HasValue)
            .When(x => x.Profile == null && x.ProfileName.IsNotNullOrEmpty(), ApplyConditionTo.CurrentValidator)
            .OverridePropertyName("ProfileName")
            .WithMessage("You must provide a unique profile name.");
    }
}
