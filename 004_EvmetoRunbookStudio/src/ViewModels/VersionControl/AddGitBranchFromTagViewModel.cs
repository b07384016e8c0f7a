/*
 * Dialog model that creates a git branch starting at the commit of a chosen tag. The constructor
 * binds the branch service's branches into AllBranches, and the tag service's tags, sorted by
 * friendly name, into LocalTags, both on the main thread. It also preselects an optional tag.
 * DoValidate requires a selected tag and a non-empty branch name not used by any existing branch.
 * DoSave passes the name and the tag's commit id to CreateBranch. Both subscriptions are held in
 * _cleanUp and released only on a disposing call.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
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

public class AddGitBranchFromTagViewModel : SaveDialogWindowBase
{
    private static readonly AddGitBranchFromTagValidator Validator = new();
    private readonly ReadOnlyObservableCollection<GitBranch> _allBranches;
    private readonly ReadOnlyObservableCollection<GitTag> _localTags;

    private readonly IGitBranchService _branchService;
    private readonly CompositeDisposable _cleanUp;

    private GitBranch? _branch;

    /// <summary>
    /// The field starts null; the NotEmpty rule rejects null as well as an empty string.
    /// </summary>
    private string _branchName;

    private GitTag? _selectedTag;

    public AddGitBranchFromTagViewModel(
        IMessageService messageService,
        IGitBranchService branchService,
        IGitTagsService tagService,
        GitTag? gitTag = null)
        : base(messageService)
    {
        _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));
        Ensure.Any.IsNotNull(tagService, nameof(tagService));

        var allBranchesSubscription = _branchService.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _allBranches)
            .Subscribe();

        // Tags are sorted ascending by FriendlyName as text before binding, not by numeric value.
        // For example, v2, v10 and alpha are listed as alpha, v10, v2.
        var localTagsSubscription = tagService.Connect()
            .Sort(SortExpressionComparer<GitTag>.Ascending(tag => tag.FriendlyName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _localTags)
            .Subscribe();

        // The preselected tag, or null when none was passed, is assigned without raising a change
        // notification during construction.
        using (SuppressChangeNotifications())
        {
            SelectedTag = gitTag;
        }

        _cleanUp = new CompositeDisposable
        {
            localTagsSubscription,
            allBranchesSubscription
        };
    }

    public ReadOnlyObservableCollection<GitBranch> AllBranches => _allBranches;

    public GitBranch? Branch
    {
        get => _branch;
        set => this.RaiseAndSetIfChanged(ref _branch, value);
    }

    public string BranchName
    {
        get => _branchName;
        set => this.RaiseAndSetIfChanged(ref _branchName, value);
    }

    public ReadOnlyObservableCollection<GitTag> LocalTags => _localTags;

    public GitTag? SelectedTag
    {
        get => _selectedTag;
        set => this.RaiseAndSetIfChanged(ref _selectedTag, value);
    }

    protected override void Dispose(bool disposing)
    {
        // Subscriptions are released only when disposing is true, not on a non-disposing call.
        if (disposing)
        {
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        // SelectedTag is dereferenced without a null check here; the validator's NotNull rule is
        // what reports a missing tag. The new branch points at the tag's commit id, not at the tag
        // object.
        _branchService.CreateBranch(BranchName, SelectedTag!.CommitId);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private class AddGitBranchFromTagValidator : AbstractValidator<AddGitBranchFromTagViewModel>
    {
        public AddGitBranchFromTagValidator()
        {
            RuleFor(x => x.BranchName)
                .NotEmpty()
                .WithMessage("You must specify a name for the branch.");

            // The name is compared case-insensitively against every known branch, so "Feature"
            // clashes with an existing "feature". The error is attached to BranchName, and the
            // rule is skipped while the name is empty.
            RuleFor(x => x)
                .Must(x => !x.AllBranches.Any(branch => branch.FriendlyName.Equals(x.BranchName, StringComparison.OrdinalIgnoreCase)))
                .When(x => x.BranchName.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(BranchName))
                .WithMessage("You must specify a unique name for the branch.");

            RuleFor(x => x.SelectedTag)
                .NotNull()
                .WithMessage("You must select the tag from which to branch from.");
        }
    }
}
