/*
 * Validates the add-or-edit schedule form view model with FluentValidation before a schedule asset
 * is saved. Each rule is declared in the constructor, and most carry a When condition, so the
 * checks that apply depend on the form state: recurring, expiring, weekly or monthly frequency,
 * and monthly mode. Several rules validate the whole view model and use WithName to attach their
 * failure to a specific field.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Splat;
using System;
using System.Linq;
using static FluentValidation.DefaultValidatorExtensions;
using static FluentValidation.DefaultValidatorOptions;

namespace Evmeto.RunbookStudio.Validators.Automation;

public class AddOrUpdateScheduleAssetValidator : AbstractValidator<AddAutomationScheduleViewModel>
{
    public AddOrUpdateScheduleAssetValidator()
    {
        RuleFor(x => x.ScheduleName).NotEmpty().WithMessage("A schedule name is required.");

        // Can't end with a space (but can include spaces internally)
        RuleFor(x => x.ScheduleName).Length(1, 128).Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
            .When(x => x.ScheduleName.IsNotNullOrEmpty()).WithMessage(ErrorMessages.InvalidAssetName);

        // Uniqueness is a flag on the view model, so the whole model is validated rather than the
        // name string.
        RuleFor(x => x).Must(x => x.IsScheduleNameUnique).When(x => x.ScheduleName.IsNotNullOrEmpty())
            .WithMessage("You must provide a unique schedule name")
            .WithName("ScheduleName");

        RuleFor(x => x.StartTime).NotNull().WithMessage("You must provide a start time");

        RuleFor(x => x).Must(x =>
        {
            var start = x.StartTime;
            var finish = x.ExpiryTime;
            if (start == null || finish == null) return false;
            // Equal times also fail, so a start and expiry both at 10:00 is rejected.
            if (start >= finish) return false;
            return true;
        })
            .When(x => x.IsRecurring && x.IsExpirationSet && x.StartTime != null && x.ExpiryTime != null)
            .WithMessage(x => "The expiration time must occur after the start time.")
            .WithName("ExpiryTime");

        RuleFor(x => x)
            .Custom((viewModel, context) =>
            {
                var minValidValue = Limits.MinScheduleStartTime;
                // When guarantees StartTime has a value, so this comparison is a real date check;
                // a start exactly at the minimum passes.
                if (minValidValue <= viewModel.StartTime)
                {
                    return;
                }

                var errorMessage =
                    $"The start time must be on or after {minValidValue:G} UTC.";
                context.AddFailure(nameof(viewModel.StartTime), errorMessage);
            })
            .When(x => x.StartTime.HasValue);

        // Interval is required only for recurring schedules.
        RuleFor(x => x.Interval).Must(x => x.HasValue).When(x => x.IsRecurring)
            .WithMessage("You must provide a value.");

        RuleFor(x => x).Must(x => x.WeeklySchedule.GetDaysOfWeek().Any()).When(x => x.Frequency == ScheduleFrequency.Week)
            .WithMessage("You must select one or more days of the week.")
            .WithName("WeeklySchedule");

        // Either a selected calendar day or the last-day-of-month flag is enough.
        RuleFor(x => x).Must(x => x.MonthlySchedule.MonthDays.Length > 0 || x.MonthlySchedule.LastDayOfMonth)
            .When(x => x.Frequency == ScheduleFrequency.Month
                       && x.MonthlySchedule.ScheduleType == ScheduleType.MonthDays)
            .WithMessage("You must select one or more calendar days.")
            .WithName("MonthlySchedule");

        RuleFor(x => x).Must(x => x.MonthlySchedule.Occurrence.HasValue)
            .When(x => x.Frequency == ScheduleFrequency.Month
                       && x.MonthlySchedule.ScheduleType == ScheduleType.MonthlyOccurrences)
            .WithMessage("You must specify an occurrence.")
            .WithName("Occurrence");

        // Unlike the ordering check above, this applies whenever expiration is set, recurring or
        // not.
        RuleFor(x => x.ExpiryTime).NotNull().When(x => x.IsExpirationSet)
            .WithMessage("You must provide an expiration time.");

        // Null or empty descriptions skip this check; 512 characters pass and 513 fail.
        RuleFor(x => x.Description).Must(x => x.Length <= MaxDescriptionLength).When(x => x.Description.IsNotNullOrEmpty())
            .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
    }

    /// <summary>
    /// Public so the same limit can drive the message and any other code that reads it.
    /// </summary>
    public const int MaxDescriptionLength = 512;
}
