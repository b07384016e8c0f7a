/*
 * Backs the dialog for cloning from a GitHub Enterprise server. It loads the organizations and the
 * server's repositories once, at construction, and shows only the repositories whose owner matches
 * the chosen organization. The chosen repository's HTTPS address is copied into the base class's
 * SourceUri, from which the base builds the target folder and performs the clone. All
 * subscriptions share one disposable group that is released in Dispose, and validation requires a
 * destination, an organization and a repository.
 */
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromGitHubEnterpriseViewModel : CloneRepositoryBaseViewModel
    {
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        private readonly ReadOnlyObservableCollection<GitHubOrganization> _organizations;
        /// <summary>
        /// Holds every subscription made in the constructor; disposing it stops the list updates
        /// and the SourceUri binding together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;

        /// <summary>
        /// One validator instance serves every dialog; its rules read only the view model passed to
        /// them, so sharing it carries no per-dialog state.
        /// </summary>
        private static readonly CloneFromGitHubEnterpriseValidator Validator = new();

        private GitHubOrganization _organization;
        private GitRemoteRepository _repository;

        public CloneFromGitHubEnterpriseViewModel(IDialogService dialogService,
                                                  IFileService fileService,
                                                  IMessageService messageService,
                                                  ITeamService teamService)
            : base(dialogService, fileService, messageService, teamService)
        {
            // Created before the subscriptions below, because each of them adds itself to this
            // group through DisposeWith.
            _cleanUp = new CompositeDisposable();

            // Organizations and repositories are fetched once when the dialog opens; a failed
            // fetch is shown and leaves its list empty.
            Observable.FromAsync(() => teamService.GetGitHubOrganizations())
                .Catch((Exception ex) =>
                {
                    // ShowError receives the exception object here, not just its message.
                    ShowError(ex);
                    // Returning a normal one-value sequence lets the chain complete instead of
                    // ending the subscription with an error, which would leave Bind with nothing
                    // further to deliver.
                    return Observable.Return<IList<GitHubOrganization>>(Array.Empty<GitHubOrganization>());
                })
                .SelectMany(x => x)
                .ToObservableChangeSet()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _organizations)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Only the chosen organization's repositories are listed.
            FetchRemoteRepositories(GitProvider.GitHubEnterprise)
                .Filter(this.WhenAnyValue(x => x.Organization).Select(BuildRepositoryFilter))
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
        /// Each new value produces a fresh predicate for the repository filter, so the visible list
        /// is rebuilt for that organization; change notification is raised only when the value
        /// differs.
        /// </summary>
        public GitHubOrganization Organization
        {
            get => _organization;
            set => this.RaiseAndSetIfChanged(ref _organization, value);
        }

        public IEnumerable<GitHubOrganization> Organizations => _organizations;

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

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

        protected override async Task<FluentValidation.Results.ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// Keeps repositories whose Owner equals the organization's Login under an ordinal,
        /// case-sensitive comparison, so Login "Ops" keeps owner "Ops" but drops "ops". With no
        /// organization chosen, the null-conditional yields null, the comparison with true fails,
        /// and the list stays empty.
        /// </summary>
        private static Func<GitRemoteRepository, bool> BuildRepositoryFilter(GitHubOrganization organization)
        {
            return repository => organization?.Login.Equals(repository.Owner, StringComparison.Ordinal) == true;
        }

        private sealed class CloneFromGitHubEnterpriseValidator : FluentValidation.AbstractValidator<CloneFromGitHubEnterpriseViewModel>
        {
            public CloneFromGitHubEnterpriseValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // NotEmpty on a reference property fails when it is null, so this message appears
                // until an organization is picked.
                RuleFor(x => x.Organization).NotEmpty().WithMessage("You must select an organization.");
                RuleFor(x => x.Repository).NotEmpty().WithMessage("You must select a repository to clone.");
            }
        }
    }
}
