using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

/// <summary>
/// Dialog that stashes the working directory, with git's default message unless the user
/// overrides it; Stash holds the created stash after a successful save.
/// </summary>
public sealed class AddGitStashViewModel : SaveDialogWindowBase, IHasValidationResult
{
    private static readonly AddGitStashValidator Validator = new();

    private readonly IDocumentManager _documentManager;
    private readonly ITeamService _teamService;

    private string _message = string.Empty;
    private bool _overrideDefaultMessage;

    public AddGitStashViewModel(IDocumentManager documentManager, IMessageService messageService, ITeamService teamService)
        : base(messageService)
    {
        _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
    }

    public string Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }

    public bool OverrideDefaultMessage
    {
        get => _overrideDefaultMessage;
        set => this.RaiseAndSetIfChanged(ref _overrideDefaultMessage, value);
    }

    public GitStash? Stash { get; private set; }

    protected override async Task DoSave()
    {
        // A null message lets git write its default "WIP on <branch>" message.
        Stash = _teamService.Stashes.Create(OverrideDefaultMessage ? Message : null);

        // Stashing resets the working tree to HEAD, so open runbooks are read again from disk.
        await _documentManager.ReloadAllTrackedDocumentsAsync(false);
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private sealed class AddGitStashValidator : AbstractValidator<AddGitStashViewModel>
    {
        public AddGitStashValidator()
        {
            RuleFor(x => x.Message)
                .NotEmpty()
                .When(x => x.OverrideDefaultMessage)
                .WithMessage("You must provide a message for the stash.");
        }
    }
}
