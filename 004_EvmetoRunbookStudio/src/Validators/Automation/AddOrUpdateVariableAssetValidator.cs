/*
 * Validates the view model for adding or editing an Automation variable, with separate rules for
 * the name, a name-uniqueness check, type-dependent checks on the value and a length cap on the
 * description. Each value rule runs only for the data type it checks, so exactly one applies for
 * string, long, bool or DateTime.
 */
using System;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validate an Automation variable.
/// </summary>
public class AddOrUpdateVariableAssetValidator : AbstractValidator<AddOrUpdateAutomationVariableViewModel>
{
    /// <summary>
    /// Upper bound is inclusive: a 512-character description passes, 513 fails.
    /// </summary>
    public const int MaxDescriptionLength = 512;

    /// <summary>
    /// Create a new instance of <see cref="AddOrUpdateVariableAssetValidator"/>.
    /// </summary>
    public AddOrUpdateVariableAssetValidator()
    {
        // An empty name is reported here, so the rules below skip it rather than repeat the error.
        RuleFor(x => x.VariableName)
            .NotEmpty()
                .WithMessage(Resources.ErrorMessages.VariableNameRequired);

        // Name must be 1 to 128 characters, contain none of < > * % & : \ ? . + /, and not end in
        // whitespace.
        RuleFor(x => x.VariableName)
            .Length(1, 128)
            .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
            .When(x => x.VariableName.IsNotNullOrEmpty())
            .WithMessage(Resources.ErrorMessages.InvalidAssetName);

        // Rule targets the whole model so it can read IsNameUnique, and WithName reports the
        // failure against VariableName; it only runs for new variables, where VariableId is 0.
        RuleFor(x => x)
            .Must(x => x.IsNameUnique)
            .When(x => x.VariableId == 0 && x.VariableName.IsNotNullOrEmpty())
            .WithName(nameof(AddOrUpdateAutomationVariableViewModel.VariableName))
            .WithMessage(Resources.ErrorMessages.UniqueVariableNameRequired);

        RuleFor(x => x.Value)
            .NotEmpty()
            .When(x => x.DataType == typeof(string))
            .WithMessage("The value should not be empty.")
            .WithName(nameof(AddOrUpdateAutomationVariableViewModel.Value));

        // The value is parsed from its string form, so "42" passes while "4.2" or a null value
        // fails.
        RuleFor(x => x.Value)
            .Must(x => long.TryParse(x?.ToString(), out _))
            .When(x => x.DataType == typeof(long))
            .WithMessage("The value must be a valid integer.")
            .WithName(nameof(AddOrUpdateAutomationVariableViewModel.Value));

        // Only text that bool.TryParse accepts, such as "true" or "False", passes; "1" fails.
        RuleFor(x => x.Value)
            .Must(x => bool.TryParse(x?.ToString(), out _))
            .When(x => x.DataType == typeof(bool))
            .WithMessage("The value must be a value boolean")
            .WithName(nameof(AddOrUpdateAutomationVariableViewModel.Value));

        // Date/time values are only checked for being present, not parsed.
        RuleFor(x => x.Value)
            .Must(x => x != null)
            .When(x => x.DataType == typeof(DateTime))
            .WithMessage("The value must be a value date/time")
            .WithName(nameof(AddOrUpdateAutomationVariableViewModel.Value));

        // A null or empty description skips this rule.
        RuleFor(x => x.Description)
            .Must(x => x.Length <= MaxDescriptionLength)
            .When(x => x.Description.IsNotNullOrEmpty())
            .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
    }
}
