/*
 * Creates a git branch at the tip of a chosen source branch and checks the new name against every
 * branch the branch service reports. The constructor subscribes to the service's branch change
 * set, sorts it by friendly name and binds it on the main-thread scheduler into Branches, which
 * feeds both the picker and the uniqueness rule. The subscription stays in _cleanUp until Dispose.
 * DoValidate runs a shared FluentValidation validator over this instance, and DoSave passes
 * BranchName and the source tip to CreateBranch, storing the result in NewBranch.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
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
/// Dialog that creates a branch at the tip of a chosen branch, preselected by the caller;
/// NewBranch holds the created branch after a successful save.
/// </summary>
public sealed class AddGitBranchViewModel : SaveDialogWindowBase, IHasValidationResult
{
    /// <summary>
    /// A single validator serves every instance because its rules read only the view model passed
    /// to ValidateAsync.
    /// </summary>
    private static readonly AddGitBranchValidator Validator = new();

    /// <summary>
    /// Changes reach this collection only after being dispatched to the UI thread, so the
    /// uniqueness rule sees the branches as of the last dispatched change.
    /// </summary>
    private readonly ReadOnlyObservableCollection<GitBranch> _branches;
    private readonly IGitBranchService _branchService;
    private readonly CompositeDisposable _cleanUp = new();

    private GitBranch? _branchFrom;
    private string _branchName = string.Empty;

    public AddGitBranchViewModel(GitBranch branch, IMessageService messageService, IGitBranchService branchService)
        : base(messageService)
    {
        _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));

        // Local and remote branches, sorted by name, fill the picker and the uniqueness check.
        _branchService.Connect()
            .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _branches)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // The caller's preselected branch is assigned without raising PropertyChanged while the
        // dialog is still being built.
        using (SuppressChangeNotifications())
        {
            BranchFrom = branch;
        }
    }

    public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

    public GitBranch? BranchFrom
    {
        get => _branchFrom;
        set => this.RaiseAndSetIfChanged(ref _branchFrom, value);
    }

    public string BranchName
    {
        get => _branchName;
        set => this.RaiseAndSetIfChanged(ref _branchName, value);
    }

    /// <summary>
    /// Stays null until DoSave calls CreateBranch.
    /// </summary>
    public GitBranch? NewBranch { get; private set; }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Ending the subscription stops further updates to Branches before the base class
            // disposes.
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        // BranchFrom is non-null here because the validator's NotNull rule must pass before saving.
        NewBranch = _branchService.CreateBranch(BranchName, BranchFrom!.Tip);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private sealed class AddGitBranchValidator : AbstractValidator<AddGitBranchViewModel>
    {
        public AddGitBranchValidator()
        {
            RuleFor(x => x.BranchName)
                .NotEmpty()
                .WithMessage("You must specify a name for the branch.");

            // The rule targets the whole object because it needs both Branches and BranchName, and
            // OverridePropertyName puts the error on BranchName. Names are compared ignoring case,
            // so with "Main" in the list, "main" fails. The When guard leaves an empty name to the
            // NotEmpty rule alone.
            RuleFor(x => x)
                .Must(x => !x.Branches.Any(branch => branch.FriendlyName.EqualsIgnoreCase(x.BranchName)))
                .When(x => x.BranchName.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(BranchName))
                .WithMessage("You must specify a unique name for the branch.");

            RuleFor(x => x.BranchFrom)
                .NotNull()
                .WithMessage("You must select the branch from which to branch from.");
        }
    }
}
