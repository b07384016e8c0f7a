/*
 * Requires an ActivityOutputDataSource to name a source activity.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Splat;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    /// <summary>
    /// Validation for <see cref="ActivityOutputDataSource"/>
    /// </summary>
    public class ActivityOutputDataSourceValidator : AbstractValidator<ActivityOutputDataSource>
    {
        public ActivityOutputDataSourceValidator()
        {
            // NotEmpty fails on a null, empty or whitespace-only name, so a blank selection gets
            // this message.
            RuleFor(x => x.ActivityName).NotEmpty().WithMessage("You must select an activity.");
        }
    }
}
