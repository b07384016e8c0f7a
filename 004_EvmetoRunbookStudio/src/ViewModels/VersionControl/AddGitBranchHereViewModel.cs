/*
 * Dialog view model that creates a git branch at one fixed commit. The constructor binds the
 * branch service's live branch list into AllBranches, and the validator uses that list to reject a
 * name that is already taken. DoValidate runs one shared static validator against this instance.
 * DoSave passes BranchName and the commit id to the service and keeps the branch it returns.
 * Dispose ends the list subscription.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

/// <summary>
/// Dialog that creates a branch at a given commit; Branch holds the created branch after a
/// successful save.
/// </summary>
public sealed class AddGitBranchHereViewModel : SaveDialogWindowBase, IHasValidationResult
{
    private static readonly AddGitBranchHereValidator Validator = new();

    private readonly ReadOnlyObservableCollection<GitBranch> _allBranches;
    private readonly IGitBranchService _branchService;
    private readonly CompositeDisposable _cleanUp = new();
    private readonly string _commitId;

    private string _branchName = string.Empty;

    public AddGitBranchHereViewModel(string commitId, IMessageService messageService, IGitBranchService branchService)
        : base(messageService)
    {
        // A null or empty commit id throws here, so DoSave always has an id to branch from.
        _commitId = Ensure.String.IsNotNullOrEmpty(commitId, nameof(commitId));
        _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));

        // AllBranches follows every change in the service's branch set, and updates arrive on the
        // main thread where the view reads them.
        _branchService.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _allBranches)
            .Subscribe()
            .DisposeWith(_cleanUp);
    }

    public ReadOnlyObservableCollection<GitBranch> AllBranches => _allBranches;

    public GitBranch? Branch { get; private set; }

    public string BranchName
    {
        get => _branchName;
        set => this.RaiseAndSetIfChanged(ref _branchName, value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Ends the branch subscription so the service stops updating AllBranches after the
            // dialog is gone.
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        Branch = _branchService.CreateBranch(BranchName, _commitId);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private sealed class AddGitBranchHereValidator : AbstractValidator<AddGitBranchHereViewModel>
    {
        public AddGitBranchHereValidator()
        {
            RuleFor(x => x.BranchName)
                .NotEmpty()
                .WithMessage("You must specify a name for the branch.");

            // The rule takes the whole view model because it compares BranchName with AllBranches,
            // and its error is reported under BranchName. The match ignores case, so with "Main"
            // existing, "main" fails. The rule is skipped for an empty name, which then gets only
            // the first message.
            RuleFor(x => x)
                .Must(x => !x.AllBranches.Any(branch => branch.FriendlyName.EqualsIgnoreCase(x.BranchName)))
                .When(x => x.BranchName.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(BranchName))
                .WithMessage("You must specify a unique name for the branch.");
        }
    }
}
