/*
 * Gives every derived activity validator a shared rule that the activity's Name is filled in.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook;

/// <summary>
/// Validator for activities.
/// </summary>
public abstract class ActivityValidatorBase<T> : AbstractValidator<T>
    where T : Activity
{
    protected ActivityValidatorBase()
    {
        // Failures are reported under the property name Label.
        RuleFor(x => x.Name)
            .NotEmpty()
            .OverridePropertyName("Label")
            .WithMessage("You must provide a label for the activity.");
    }
}
