/*
 * Adds one rule on top of the parameterized base validator: it fails when any parameter marked as
 * required by the invoked activity type has no value assigned.
 */
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class InvokeRunbookActivityValidator : ParameterizedActivityValidator<InvokeRunbookActivity>
    {
        public InvokeRunbookActivityValidator()
        {
            RuleFor(x => x)
                .Must(HaveAllMandatoryPropertiesAssigned)
                .WithMessage("You must configure all mandatory parameters.").WithState(x => x);
        }

        private static bool HaveAllMandatoryPropertiesAssigned(InvokeRunbookActivity activity)
        {
            return activity.ActivityType.Parameters
                .Where(x => x.IsRequired)
                .All(x =>
                {
                    // A missing key leaves parameterValue null, so an absent entry and an explicit
                    // NullDataSource both count as unassigned; with no required parameters, All
                    // returns true.
                    activity.Parameters.TryGetValue(x.Id, out var parameterValue);

                    return parameterValue != null &&
                        !(parameterValue is NullDataSource);
                });
        }
    }
}
