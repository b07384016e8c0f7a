/*
 * Validates a new runbook job schedule by requiring a schedule and a run-on host, then applying
 * the runbook parameter validator to every parameter in the list.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validate the parameters entered when creating a runbook job schedule.
/// </summary>
public class CreateJobScheduleValidator : AbstractValidator<AddOrUpdateJobScheduleViewModel>
{
    public CreateJobScheduleValidator()
    {
        RuleFor(x => x.SelectedSchedule)
            .NotEmpty()
            .WithMessage("You must select a schedule.");

        RuleFor(x => x.RunOn)
            .NotEmpty()
            .WithMessage("You must select a host to run on.");

        RuleForEach(x => x.Parameters).SetValidator(new RunbookJobParameterValidator());
    }
}
