/*
 * Checks a constant value typed by the user. The value must be non-empty. Unless it was picked
 * from a list of choices or is typed as object or PSObject, it must also convert to its declared
 * type under the invariant culture.
 */
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class ConstantValueDataSourceViewModelValidator : AbstractValidator<ConstantValueDataSourceViewModel>
{
    public ConstantValueDataSourceViewModelValidator()
    {
        RuleFor(x => x)
            .Custom(MustBeValidValue);
    }

    private static void MustBeValidValue(ConstantValueDataSourceViewModel viewModel, ValidationContext<ConstantValueDataSourceViewModel> context)
    {
        var value = viewModel.Value?.ToString();
        if (string.IsNullOrEmpty(value))
        {
            // A null Value, or one whose text is empty, fails here and skips the type check.
            context.AddFailure(nameof(viewModel.Value), "You must provide a value.");
            return;
        }

        // These will be selected from the dropdown and not populated by the user, no need to validate
        if (viewModel.Values.Any())
        {
            return;
        }

        try
        {
            // Types that IsBooleanType accepts are tested as bool, while the messages still name
            // the declared type.
            var valueType = viewModel.ValueType.IsBooleanType() ? typeof(bool) : viewModel.ValueType;
            if (valueType == typeof(PSObject) || valueType == typeof(object))
            {
                return;
            }

            // The converted value is discarded and only the exception matters. For an Int32 type,
            // "12a" throws FormatException and "3000000000" throws OverflowException, and both
            // give "You must provide a valid Int32."
            Convert.ChangeType(viewModel.Value, valueType, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            context.AddFailure(nameof(viewModel.Value),
                $"You must provide a valid {viewModel.ValueType.Name}.");
        }
        catch (InvalidCastException)
        {
            context.AddFailure(nameof(viewModel.Value),
                $"You must provide a valid {viewModel.ValueType.Name}.");
        }
        catch (OverflowException)
        {
            context.AddFailure(nameof(viewModel.Value),
                $"You must provide a valid {viewModel.ValueType.Name}.");
        }
    }
}
