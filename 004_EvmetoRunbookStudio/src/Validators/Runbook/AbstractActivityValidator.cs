using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook;

/// <summary>
/// Base class for activity validators
/// </summary>
public class AbstractActivityValidator<T> : AbstractValidator<T> where T : Activity
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AbstractActivityValidator{T}"/> class.
    /// </summary>
    public AbstractActivityValidator()
    {
        // The activity itself is attached as custom state so whoever reads the failure can find
        // the offending activity.
        RuleFor(x => x.Name).NotEmpty()
            .WithMessage("An activity label is required.")
            .WithState(x => x);
    }

    /// <summary>
    /// Validates the contents of the provided validation context.
    /// </summary>
    /// <param name="context">The context containing the data to be validated.</param>
    /// <param name="result">The result of the validation process.</param>
    /// <returns>True if successful, otherwise false.</returns>
    protected override bool PreValidate(ValidationContext<T> context, ValidationResult result)
    {
        // Guards the dereference below; a null context would otherwise throw on
        // InstanceToValidate.
        Ensure.Any.IsNotNull(context, nameof(context));

        // If the activity is disabled, no validation occurs.
        return context.InstanceToValidate.IsEnabled;
    }
}
