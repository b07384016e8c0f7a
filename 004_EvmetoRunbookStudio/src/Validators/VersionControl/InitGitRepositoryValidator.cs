using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Validators.VersionControl;

/// <summary>
/// Validator for the <see cref="InitGitRepositoryViewModel"/>
/// </summary>
public class InitGitRepositoryValidator : AbstractValidator<InitGitRepositoryViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InitGitRepositoryValidator"/> class.
    /// </summary>
    public InitGitRepositoryValidator()
    {
        // The selected profile must be an object; unlike the text fields, emptiness here means
        // null.
        RuleFor(x => x.Profile)
            .NotNull()
            .WithMessage("You must select a team profile.");

        RuleFor(x => x.RepositoryName)
            .NotEmpty()
            .WithMessage("You must specify a repository name.");

        // Only presence is checked here; whether the folder exists or is writable is not.
        RuleFor(x => x.Destination)
            .NotEmpty()
            .WithMessage("You must specify a folder.");
    }
}
