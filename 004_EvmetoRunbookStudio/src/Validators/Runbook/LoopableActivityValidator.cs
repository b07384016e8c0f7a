/*
 * Supplies base rules for validators of loopable activities that apply only while the loop exit
 * condition is enabled: the condition then needs a non-empty expression, and the loop delay must
 * be non-zero.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public abstract class LoopableActivityValidator<T> : AbstractActivityValidator<T>
        where T : LoopableActivity
    {
        protected LoopableActivityValidator()
        {
            RuleFor(x => x.LoopExitCondition)
                .Must(x => !string.IsNullOrEmpty(x.Expression))
                .When(x => x.LoopExitCondition.IsEnabled)
                .WithMessage("You must provide a retry exit condition.").WithState(x => x);

            // Only a delay of exactly 0 seconds fails, and any other value, including a negative
            // one, passes this rule.
            RuleFor(x => x.LoopDelay)
                .Must(x => x.TotalSeconds != 0d)
                .When(x => x.LoopExitCondition.IsEnabled)
                .WithMessage("You must specify a retry loop delay.").WithState(x => x);
        }
    }
}
