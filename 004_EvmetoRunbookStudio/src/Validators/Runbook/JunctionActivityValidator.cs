/*
 * Checks the links around a junction activity. A junction should have at least one incoming and
 * one outgoing link, may have at most one incoming pipeline link, and should not send a pipeline
 * link onward without receiving one. Only the multiple-incoming-pipeline case is an error; the
 * other three are warnings, and each passes the junction to the context helper. The four rules run
 * independently, so a junction with no links at all gets two warnings.
 */
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class JunctionActivityValidator :
        AbstractActivityValidator<JunctionActivity>
    {
        public JunctionActivityValidator()
        {
            RuleFor(x => x)
                .Custom(MustHaveOneOrMoreIncomingLinks);

            RuleFor(x => x)
                .Custom(MustHaveOneOrMoreOutgoingLinks);

            RuleFor(x => x)
                .Custom(MustHaveZeroOrOneIncomingPipelineLinks);

            RuleFor(x => x)
                .Custom(MustNotHaveOutgoingPipelineLinkWithoutIncomingPipelineLink);
        }

        private static void MustHaveOneOrMoreIncomingLinks(
            JunctionActivity activity,
            ValidationContext<JunctionActivity> validationContext)
        {
            if (!activity.IncomingLinks.Any())
            {
                validationContext.AddWarning("Junction should have incoming link(s).", activity);
            }
        }

        private static void MustHaveOneOrMoreOutgoingLinks(
            JunctionActivity activity,
            ValidationContext<JunctionActivity> validationContext)
        {
            if (!activity.OutgoingLinks.Any())
            {
                validationContext.AddWarning("Junction should have outgoing link(s).", activity);
            }
        }

        private static void MustHaveZeroOrOneIncomingPipelineLinks(
            JunctionActivity activity,
            ValidationContext<JunctionActivity> validationContext)
        {
            // Two incoming pipeline links give a count of 2 and the error, whatever other link
            // types are present; a single pipeline link passes.
            if (activity.IncomingLinks.Count(x => x.LinkType == LinkType.Pipeline) > 1)
            {
                validationContext.AddError("Junction should have zero or one incoming pipeline link(s).", activity);
            }
        }
        private static void MustNotHaveOutgoingPipelineLinkWithoutIncomingPipelineLink(
            JunctionActivity activity,
            ValidationContext<JunctionActivity> validationContext)
        {
            // Any incoming pipeline link ends the check early, so the warning fires only when
            // outgoing pipeline links exist and none come in.
            if (activity.IncomingLinks.Any(x => x.LinkType == LinkType.Pipeline)) return;
            if (activity.OutgoingLinks.Any(x => x.LinkType == LinkType.Pipeline))
            {
                validationContext.AddWarning(
                    "Junction without incoming pipeline link should not have outgoing pipeline link.", activity);
            }
        }
    }
}
