/*
 * Dialog view model for renaming a local git branch. It keeps Branches in sync with the branch
 * service's local branches on the main thread and seeds the displayed names from the given branch.
 * It validates NewName as non-empty, unique among local branches ignoring case, and matching a
 * branch-name pattern. On save it asks the service to rename and replaces Branch with the returned
 * branch.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class RenameGitBranchViewModel : SaveDialogWindowBase, IRenameGitBranchViewModel
    {
        /// <summary>
        /// Shared by every instance, so the rule set is built once rather than per dialog.
        /// </summary>
        private static readonly RenameBranchValidator Validator = new();

        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        private readonly IGitBranchService _branchService;
        /// <summary>
        /// Owns the subscription that keeps Branches in sync.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        private GitBranch _branch;
        private string newName;

        public RenameGitBranchViewModel(GitBranch branch,
                                        IMessageService messageService,
                                        IGitBranchService branchService) : base(messageService)
        {
            _branch = Ensure.Any.IsNotNull(branch, nameof(branch));
            _branchService = Ensure.Any.IsNotNull(branchService, nameof(branchService));

            // Connect streams the current local branches and every later change. Bind fills the
            // read-only collection, marshalled to the main thread because the view binds to it.
            // Subscribe is what starts the pipeline.
            _branchService.Local.Connect()
                          .ObserveOn(RxSchedulers.MainThreadScheduler)
                          .Bind(out _branches)
                          .Subscribe()
                          .DisposeWith(_cleanUp);

            CurrentName = branch.FriendlyName;
            IsTracking = branch.IsTracking;
            Tracking = branch.TrackedBranchFriendlyName;

            // NewName starts as the current name. If the branch being renamed is one of the local
            // branches, the untouched value fails the uniqueness rule; for example, renaming
            // "main" without editing reports a duplicate.
            NewName = branch.FriendlyName;
        }

        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;

        public string CurrentName { get; }

        public bool IsTracking { get; }

        public string NewName
        {
            get => newName;
            set => this.RaiseAndSetIfChanged(ref newName, value);
        }

        public string Tracking { get; }

        public GitBranch Branch
        {
            get => _branch;
            private set => this.RaiseAndSetIfChanged(ref _branch, value);
        }

        /// <summary>
        /// Rename returns the renamed branch, which replaces Branch and raises a change
        /// notification for callers reading the result; the work is synchronous, so a completed
        /// task is returned.
        /// </summary>
        protected override Task DoSave()
        {
            Branch = _branchService.Rename(_branch, NewName);
            return Task.CompletedTask;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        private sealed class RenameBranchValidator : AbstractValidator<RenameGitBranchViewModel>
        {
            public RenameBranchValidator()
            {
                // NotEmpty fails for null, empty and whitespace-only names.
                RuleFor(x => x.NewName).NotEmpty()
                                       .WithMessage("You must provide a new name for the branch.");

                // A whole-model rule is used because it needs both Branches and NewName; the
                // case-insensitive compare makes "Main" clash with an existing "main".
                RuleFor(x => x).Custom((viewModel, context) =>
                {
                    if (viewModel.Branches.Any(branch => branch.FriendlyName.EqualsIgnoreCase(viewModel.NewName)))
                    {
                        context.AddFailure(nameof(viewModel.NewName), "You must specify a unique name for the new branch.");
                    }
                });

                // Lookahead limits the whole name to 1 to 254 characters. Each character must not
                // start ".lock", and the name must not end with "/" or ".", so "feature/x" and
                // "fix" pass while "fix/" and "fix." fail.
                RuleFor(x => x.NewName).Matches(@"(?=^.{1,254}$)(^(?:(?!\.lock).)+(?<![\/\.])$)")
                                       .When(x => x.NewName.IsNotNullOrEmpty())
                                       .WithMessage("You must provide a valid name for the new branch.");
            }
        }
    }
}
