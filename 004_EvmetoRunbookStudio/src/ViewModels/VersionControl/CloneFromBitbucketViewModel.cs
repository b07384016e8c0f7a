/*
 * Lists the Bitbucket repositories available through the team service and lets the user pick one
 * to clone. The base class provides the repository fetch and the Destination and SourceUri
 * properties; this class binds the fetched list to Repositories and pushes the chosen repository's
 * HTTPS address into SourceUri. Both subscriptions live in one CompositeDisposable that Dispose
 * releases after the base class.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Helpers;
using System.Reactive.Disposables;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromBitbucketViewModel : CloneRepositoryBaseViewModel
    {
        private static readonly CloneFromBitbucketValidator Validator = new CloneFromBitbucketValidator();

        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        private readonly CompositeDisposable _cleanUp;
        private GitRemoteRepository _repository;

        public CloneFromBitbucketViewModel(IDialogService dialogService,
                                           IFileService fileService,
                                           IMessageService messageService,
                                           ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            _cleanUp = new CompositeDisposable();

            // Results are observed on the UI thread before DynamicData's Bind changes the
            // read-only collection, so the view only sees it change there; the empty Subscribe
            // starts the pipeline.
            FetchRemoteRepositories(GitProvider.Bitbucket)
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

        /// <summary>
        /// Exposes the bound collection, which Bind keeps in step with the fetched results, as a
        /// plain sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GitRemoteRepository> Repositories => _repositories;

        /// <summary>
        /// A null selection flows through the constructor's null-conditional select and sets
        /// SourceUri to null.
        /// </summary>
        public GitRemoteRepository Repository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Releases both subscriptions only after the base class has been disposed.
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        private sealed class CloneFromBitbucketValidator : AbstractValidator<CloneFromBitbucketViewModel>
        {
            public CloneFromBitbucketValidator()
            {
                RuleFor(x => x.Destination)
                    .NotEmpty()
                    .WithMessage("You must specify a location to clone the repository into.");
                // Validation fails while Repository is null or Destination is null or empty, so
                // both must be filled in before the form is valid.
                RuleFor(x => x.Repository)
                    .NotEmpty()
                    .WithMessage("You must select a repository to clone.");
            }
        }
    }
}
