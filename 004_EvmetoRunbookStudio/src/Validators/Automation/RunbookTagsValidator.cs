/*
 * Validates the runbook tag list: each existing tag through RunbookTagValidator, and a proposed
 * new tag name against the existing names.
 */
using System;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validator for <see cref="RunbookTagsViewModel"/>.
/// </summary>
public sealed class RunbookTagsValidator : AbstractValidator<RunbookTagsViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookTagsValidator"/> class.
    /// </summary>
    public RunbookTagsValidator()
    {
        RuleForEach(x => x.Tags).SetValidator(new RunbookTagValidator());

        // The comparison ignores case, so a new name Prod fails when prod already exists. The rule
        // is skipped while NewTagName is empty.
        RuleFor(x => x)
            .Must(self => !self.Tags.Any(tag => tag.Name.Equals(self.NewTagName, StringComparison.OrdinalIgnoreCase)))
            .When(x => x.NewTagName.IsNotNullOrEmpty())
            .WithName("NewTagName")
            .WithMessage(self =>
                "Invalid tag name. The tag name'" +
                self.NewTagName +
                "' is already in use. Tag names are case-insensitive.");
    }
}
