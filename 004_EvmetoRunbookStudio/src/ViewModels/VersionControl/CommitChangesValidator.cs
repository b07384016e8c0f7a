/*
 * Defines the commit dialog's rules: a Git profile must be selected, and the summary must be
 * non-empty and must not begin with whitespace. The two summary rules are separate, so both can
 * report a message for the same summary.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class CommitChangesValidator : AbstractValidator<CommitChangesViewModel>
{
    public CommitChangesValidator()
    {
        RuleFor(x => x.Profile)
            .NotEmpty()
            .WithMessage("You must select a Git profile.");

        RuleFor(x => x.Summary)
            .Must(x => !x.StartsWithWhiteSpace())
            .WithMessage("You must remove leading spaces from the summary");

        RuleFor(x => x.Summary)
            .NotEmpty()
            .WithMessage("You must provide a commit summary.");
    }
}
