/*
 * Checks one runbook job parameter. An empty value fails only when the parameter is required, a
 * string parameter accepts any non-empty text, and any other type must pass a conversion check
 * against ParameterType.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validator for <see cref="RunbookJobParameterViewModel"/>.
/// </summary>
public sealed class RunbookJobParameterValidator : AbstractValidator<RunbookJobParameterViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookJobParameterValidator"/> class.
    /// </summary>
    public RunbookJobParameterValidator()
    {
        RuleFor(x => x)
            .Custom(ValidateParameter);
    }

    private static void ValidateParameter(
        RunbookJobParameterViewModel parameter,
        ValidationContext<RunbookJobParameterViewModel> context)
    {
        // Testing ToString covers both a null Value and a value whose text is empty; an optional
        // empty parameter returns without error.
        if (string.IsNullOrEmpty(parameter.Value?.ToString()))
        {
            if (parameter.IsRequired)
            {
                context.AddFailure(parameter.ParameterName, "You must provide value.");
            }

            return;
        }

        if (parameter.ParameterType == typeof(string))
        {
            return;
        }

        if (parameter.Value.CanChangeTypeTo(parameter.ParameterType))
        {
            return;
        }

        // Failures are keyed by ParameterName, so each message lands on its own parameter.
        context.AddFailure(parameter.ParameterName, $"You must provide a valid {parameter.TypeName} value.");
    }
}
