/*
 * Validates one runbook tag: name and value must be non-empty, and the name must not match another
 * tag in AllTags, ignoring case.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

public sealed class RunbookTagValidator : AbstractValidator<RunbookTagViewModel>
{
    public RunbookTagValidator()
    {
        RuleFor(x => x.Name).NotEmpty().WithMessage("You must provide a name for the tag.");
        RuleFor(x => x.Value).NotEmpty().WithMessage("You must provide a value for the tag.");
        // The tag itself is excluded by reference, so editing 'Env' never clashes with itself,
        // while another tag named 'env' does; the error is reported under Name.
        RuleFor(x => x).Must(self => !self.AllTags.Where(tag => !ReferenceEquals(self, tag)).Any(tag => tag.Name.Equals(self.Name, StringComparison.OrdinalIgnoreCase)))
            .WithName("Name")
            .WithMessage(self =>
                $"Invalid tag name. The tag name'{self.Name}' is already in use. Tag names are case-insensitive.");
    }
}
