/*
 * Validates one smart-connection field in the view model. A required field must have a value, and
 * any value present must convert to the field's declared type. Both messages carry the field name
 * as state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class SmartConnectionFieldViewModelValidator : AbstractValidator<SmartConnectionFieldViewModelBase>
    {
        public SmartConnectionFieldViewModelValidator()
        {
            RuleFor(x => x)
               .Must(x => x.HasValue)
               .When(x => x.IsRequired, ApplyConditionTo.AllValidators)
               .WithState(x => x.Name)
               .WithMessage(x => $"You must provide a value for '{x.Name}'.");

            RuleFor(x => x)
               .Must(IsValueValid)
               .When(x => x.HasValue, ApplyConditionTo.AllValidators)
               .WithState(x => x.Name)
               .WithMessage(x => $"You must provide a valid {x.TypeName} value.");
        }

        private static bool IsValueValid(SmartConnectionFieldViewModelBase viewModel)
        {
            // An unknown or unresolvable type name returns null here rather than throwing, so the
            // value is then only checked as a string.
            Type dataType = Type.GetType(viewModel.TypeName, throwOnError: false) ?? typeof(string);
            return viewModel.Value.CanChangeTypeTo(dataType);
        }
    }
}
