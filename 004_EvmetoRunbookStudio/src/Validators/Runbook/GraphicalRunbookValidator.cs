/*
 * Validates a graphical runbook as a whole with FluentValidation: its name must be present and
 * well formed, it must not be cyclical, and enabled activities must have distinct names ignoring
 * case. Each parameter, output type, link and activity is then passed to a child validator for its
 * kind. Each child validator is built once in the constructor and reused for every element. The
 * runbook-level rules attach the runbook itself as failure state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Validators;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class GraphicalRunbookValidator : AbstractValidator<IGraphicalRunbook>
    {
        public GraphicalRunbookValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithSeverity(Severity.Error)
                .WithMessage(ErrorMessages.RunbookNameIsRequired).WithState(x => x);

            // This rule runs only when the name is non-empty, so an empty name produces just the
            // required-name error and not a second one.
            RuleFor(x => x.Name)
                .Must(x => x.IsValidRunbookName())
                .When(x => x.Name.IsNotNullOrEmpty())
                .WithSeverity(Severity.Error)
                .WithMessage(ErrorMessages.InvalidRunbookName).WithState(x => x);

            // No severity is set, so FluentValidation's default of Error applies.
            RuleFor(x => x)
                .Must(x => !x.IsCyclical())
                .WithMessage(ErrorMessages.RunbookCycleFound).WithState(x => x);

            RuleFor(x => x.Activities)
                .Custom(MustNotHaveDuplicateActivityNames);

            var parameterValidator = new RunbookParameterValidator();
            RuleForEach(x => x.Parameters)
                .SetValidator(parameterValidator);

            var runbookOutputValidator = new RunbookOutputValidator();
            RuleForEach(x => x.OutputTypes)
                .SetValidator(runbookOutputValidator);

            var activityLinkValidator = new ActivityLinkValidator();
            RuleForEach(x => x.Links)
                .SetValidator(activityLinkValidator);

            var activityValidator = new ActivityValidator();
            RuleForEach(x => x.Activities)
                .SetValidator(activityValidator);
        }

        private static void MustNotHaveDuplicateActivityNames(
            IEnumerable<Activity> activities,
            ValidationContext<IGraphicalRunbook> validationContext)
        {
            // Disabled and unnamed activities are skipped, and the rest are grouped by
            // upper-invariant name, so 'Start' and 'start' share a group; every group with more
            // than one member adds exactly one failure.
            foreach (var sameNameGroup in activities
                .Where(x => x.IsEnabled && x.Name.IsNotNullOrEmpty())
                .GroupBy(x => x.Name.ToUpperInvariant())
                .Where(x => x.Count() != 1))
            {
                var activityWithDuplicateName = sameNameGroup.First();
                var errorMessage = $"The runbook contains two or more activities named '{activityWithDuplicateName.Name}'." +
                                   " Note: activity names are case-insensitive";

                // The empty property name ties the failure to the runbook rather than to a
                // property, and the message uses the spelling of the group's first activity.
                var failure = new FluentValidation.Results.ValidationFailure(string.Empty, errorMessage)
                {
                    CustomState = validationContext.InstanceToValidate
                };
                validationContext.AddFailure(failure);
            }
        }
    }
}
