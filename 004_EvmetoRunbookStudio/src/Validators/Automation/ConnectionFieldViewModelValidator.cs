/*
 * Validates a single connection field: a required field must have a value, and any supplied value
 * must convert to the type named by the field. Both rules attach the field's Name as custom state
 * so callers can tie errors back to the field.
 */
using System;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validator for connection fields.
/// </summary>
public class ConnectionFieldViewModelValidator : AbstractValidator<ConnectionFieldViewModelBase>
{
    public ConnectionFieldViewModelValidator()
    {
        RuleFor(x => x)
            .Must(x => x.HasValue)
            .When(x => x.IsRequired)
            .WithState(x => x.Name)
            .WithMessage(x => $"You must provide a value for '{x.Name}'.");

        RuleFor(x => x)
            .Must(IsValueValid)
            .When(x => x.HasValue)
            .WithState(x => x.Name)
            .WithMessage(x => $"You must provide a valid {x.TypeName} value.");
    }

    private static bool IsValueValid(ConnectionFieldViewModelBase viewModel)
    {
        // An unknown type name yields null instead of throwing, and the value is then checked
        // against string.
        var type = System.Type.GetType(viewModel.TypeName, false) ?? typeof(string);
        return viewModel.Value.CanChangeTypeTo(type);
    }
}
