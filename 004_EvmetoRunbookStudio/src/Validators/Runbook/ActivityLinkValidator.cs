/*
 * Validates an ActivityLink: both ends must be set, and no other link in the same runbook may join
 * the same parent and child. Disabled links skip every rule, because PreValidate returns false for
 * them.
 */
using System.Linq;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class ActivityLinkValidator : AbstractValidator<ActivityLink>
    {
        public ActivityLinkValidator()
        {
            RuleFor(x => x.ParentActivity)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must connect the link to a source activity.");

            RuleFor(x => x.ChildActivity)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must connect the link to a destination activity.");

            RuleFor(x => x)
                .Must(NotDuplicateAnotherLink)
                .WithState(x => x)
                .WithMessage(ErrorMessages.DuplicateLinkFound);
        }

        protected override bool PreValidate(ValidationContext<ActivityLink> context, ValidationResult result)
        {
            Ensure.Any.IsNotNull(context, nameof(context));

            return context.InstanceToValidate.IsEnabled;
        }

        /// <summary>
        /// A link is a duplicate only when another link with a different Id has both the same child
        /// and the same parent. The Id filter keeps the link from matching itself, and a runbook
        /// with no other links passes.
        /// </summary>
        private static bool NotDuplicateAnotherLink(ActivityLink link)
        {
            return link.Runbook.Links
                .Where(x => x.Id != link.Id)
                .All(x => x.ChildActivity != link.ChildActivity || x.ParentActivity != link.ParentActivity);
        }
    }
}
