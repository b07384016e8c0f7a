/*
 * Backs the dialog for cloning from GitHub. It loads the account's GitHub repositories once, at
 * construction, into a bindable list and copies the selected repository's HTTPS address into
 * SourceUri, from which the base class derives the target folder and performs the clone. Both
 * subscriptions are held in one disposable group that is released in Dispose. Validation requires
 * a destination and a selected repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromGitHubViewModel : CloneRepositoryBaseViewModel
    {
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        private readonly CompositeDisposable _cleanUp;

        /// <summary>
        /// A single static instance is reused by every dialog; its rules hold no per-dialog data.
        /// </summary>
        private static readonly CloneFromGitHubValidator Validator = new();

        private GitRemoteRepository _repository;

        public CloneFromGitHubViewModel(IDialogService dialogService,
                                        IFileService fileService,
                                        IMessageService messageService,
                                        ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            _cleanUp = new CompositeDisposable();

            // List changes are moved to the main thread before Bind, so the collection the view
            // displays is modified only there. A failed fetch has already been turned into an
            // empty list by the base method.
            FetchRemoteRepositories(GitProvider.GitHub)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _repositories)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // The selected repository's address is what gets cloned.
            this.WhenAnyValue(x => x.Repository)
                .Select(x => x?.HttpsUri)
                .BindTo(this, x => x.SourceUri)
                .DisposeWith(_cleanUp);
        }

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        /// <summary>
        /// Setting null, as when the selection is cleared, makes SourceUri null, and the base then
        /// computes an empty target path.
        /// </summary>
        public GitRemoteRepository Repository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        private sealed class CloneFromGitHubValidator : AbstractValidator<CloneFromGitHubViewModel>
        {
            public CloneFromGitHubValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // NotEmpty fails for a null reference, so a clone cannot be attempted without a
                // selection.
                RuleFor(x => x.Repository).NotEmpty().WithMessage("You must select a repository to clone.");
            }
        }
    }
}
