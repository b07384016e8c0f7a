/*
 * Checks a runbook parameter's name and, for int and bool parameters, checks that its default
 * value parses as that type; each failure carries the parameter as its state.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class RunbookParameterValidator : AbstractValidator<RunbookParameter>
    {
        public RunbookParameterValidator()
        {
            // WithState and WithMessage attach only to the Must step. An empty name therefore
            // fails NotEmpty with FluentValidation's default message, and under the default
            // Continue cascade it still goes on to the Must check.
            RuleFor(x => x.Name)
                .NotEmpty()
                .Must(IsValidPowerShellName)
                .WithState(x => x)
                .WithMessage(ErrorMessages.InvalidRunbookName);

            RuleFor(x => x.DefaultValue)
                .Must(IsValidInteger)
                .When(x => x.TypeName == typeof(int).FullName)
                .WithState(x => x)
                .WithMessage("The default value is not a valid integer.");

            RuleFor(x => x.DefaultValue)
                .Must(IsValidBool)
                .When(x => x.TypeName == typeof(bool).FullName)
                .WithState(x => x)
                .WithMessage("The default value is not a valid boolean.");
        }

        private static bool IsValidBool(object value)
        {
            var stringValue = value?.ToString();
            return stringValue.IsNullOrEmpty() || bool.TryParse(stringValue, out _);
        }

        private static bool IsValidInteger(object value)
        {
            var stringValue = value?.ToString();
            return stringValue.IsNullOrEmpty() || int.TryParse(stringValue, out _);
        }

        private static bool IsValidPowerShellName(string name) => name.IsNotNullOrEmpty() && name.IsValidRunbookParameterName();
    }
}
