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

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Clone dialog for a GitHub source; the user picks one repository from the remote list.
    /// </summary>
    public sealed class CloneFromGitHubViewModel : CloneRepositoryBaseViewModel
    {
        private readonly ReadOnlyObservableCollection<GitRemoteRepository> _repositories;
        private readonly CompositeDisposable _cleanUp;

        private static readonly CloneFromGitHubValidator Validator = new();

        private GitRemoteRepository _repository;

        public IEnumerable<GitRemoteRepository> Repositories => _repositories;

        public GitRemoteRepository Repository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Also disposes the subscriptions that fill the repository list, after the base class
            // has been disposed.
            _cleanUp.Dispose();
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            // Runs the static validator against this instance; a destination and a selected
            // repository are both required.
            return await Validator.ValidateAsync(this);
        }

        private sealed class CloneFromGitHubValidator : AbstractValidator<CloneFromGitHubViewModel>
        {
            public CloneFromGitHubValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // NotEmpty on a reference property only rejects null here, so any selected
                // repository passes.
                RuleFor(x => x.Repository).NotEmpty().WithMessage("You must select a repository to clone.");
            }
        }
    }
}
