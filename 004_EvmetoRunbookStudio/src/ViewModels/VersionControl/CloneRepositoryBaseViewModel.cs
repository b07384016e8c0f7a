/*
 * Holds what every clone dialog shares: the destination folder, a source URI that each derived
 * view model sets, and the full target path built from both. Clone validates through the derived
 * ValidateAsync and confirms or creates the destination. It then asks the team service to clone
 * into the destination plus a repository-named subfolder and opens the result. The fetch helpers
 * give derived classes provider repositories and GitHub organizations, with failures shown to the
 * user instead of thrown. Browse fills Destination from a folder picker.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using LibGit2Sharp;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public abstract class CloneRepositoryBaseViewModel : RunbookStudioView, IRepositorySelectorViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;

        private string _destination = string.Empty;
        private string _fullPath = string.Empty;
        /// <summary>
        /// Backs SourceUri; only derived classes set it, from a selected repository or from typed
        /// text.
        /// </summary>
        private Uri _source;

        protected CloneRepositoryBaseViewModel(IDialogService dialogService,
                                               IFileService fileService,
                                               IMessageService messageService,
                                               ITeamService teamService)
            : base(messageService)
        {
            // Null services are rejected at construction rather than at first use.
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            Browse = ReactiveCommand.Create(OnBrowse);
            // Recomputes FullPath whenever SourceUri or Destination changes, once the throttle
            // settles; FullPath is for display, while Clone computes its own path.
            this.WhenAnyValue(x => x.SourceUri, x => x.Destination)
                .ThrottleUserInput()
                .Select(_ => FormatPath())
                .BindTo(this, x => x.FullPath);
        }

        public ReactiveCommand<Unit, Unit> Browse { get; }

        public string Destination
        {
            get => _destination;
            set => this.RaiseAndSetIfChanged(ref _destination, value);
        }

        public string FullPath
        {
            get => _fullPath;
            protected set => this.RaiseAndSetIfChanged(ref _fullPath, value);
        }

        public Uri SourceUri
        {
            get => _source;
            protected set => this.RaiseAndSetIfChanged(ref _source, value);
        }

        /// <summary>
        /// Returns true after a successful clone and open. It returns null when validation fails,
        /// when the user declines to create the folder, or when any step throws, in which case the
        /// message is shown.
        /// </summary>
        public async Task<bool?> Clone()
        {
            EnableAllProperties();
            // ConfigureAwait(true) resumes on the captured context, so the property set, prompts
            // and busy cursor that follow stay on the UI thread.
            ValidationResult = await ValidateAsync().ConfigureAwait(true);
            if (!ValidationResult.IsValid)
            {
                return default;
            }

            try
            {
                // Called inside the try, so a failure while creating the folder is caught and
                // shown like a failed clone.
                if (!CheckIfDestinationExists())
                {
                    return default;
                }

                using (ShowBusyCursor())
                {
                    // Clones into the destination plus a repository folder, not into Destination
                    // itself. The path is rebuilt here, as the throttled FullPath may lag typing.
                    var fullPath = FormatPath();
                    await _teamService.CloneRepository(SourceUri,
                                                                fullPath);
                    // Reached only after the clone task has completed without throwing.
                    _teamService.OpenRepository(fullPath);
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowError(e.Message);
                return default;
            }
        }

        /// <summary>
        /// The provider's repositories, fetched once when the dialog opens; a failed fetch is shown
        /// and leaves the list empty.
        /// </summary>
        protected IObservable<IChangeSet<GitRemoteRepository>> FetchRemoteRepositories(GitProvider provider)
        {
            return Observable.FromAsync(() => _teamService.GetRemoteRepositories(provider))
                .Catch((Exception ex) =>
                {
                    ShowError(ex);
                    return Observable.Return<IList<GitRemoteRepository>>(Array.Empty<GitRemoteRepository>());
                })
                .SelectMany(x => x)
                .ToObservableChangeSet();
        }

        /// <summary>
        /// Clears only Destination and the validation state; SourceUri and any selection in a
        /// derived dialog keep their values.
        /// </summary>
        public void Reset()
        {
            Destination = string.Empty;
            ResetValidation();
        }

        /// <summary>
        /// Example: Destination C:\src with a SourceUri whose path is /team/tools.git gives
        /// LocalPath /team/tools.git, the name tools, and the result C:\src\tools. The method
        /// returns empty when either input is missing, which is what FullPath shows until both are
        /// chosen.
        /// </summary>
        protected string FormatPath()
        {
            var source = SourceUri?.LocalPath;
            if (source.IsNullOrEmpty() ||
               Destination.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var repositoryName = Path.GetFileNameWithoutExtension(source);
            if (repositoryName != null)
            {
                // GetFullPath resolves a relative Destination against the process's current
                // directory and normalizes separators and dot segments.
                return Path.GetFullPath(Path.Combine(Destination, repositoryName));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike FetchRemoteRepositories, this emits organizations one at a time rather than as
        /// change sets, shows only the exception's message, and on failure ends with no items
        /// instead of an empty list.
        /// </summary>
        protected IObservable<GitHubOrganization> GetGitHubOrganizations()
        {
            return _teamService.GetGitHubOrganizations()
                               .ToObservable()
                               .SelectMany(x => x)
                               .CatchOn(RxSchedulers.MainThreadScheduler)
                               .Catch((Exception e) => { ShowError(e.Message); return Observable.Empty<GitHubOrganization>(); });
        }

        /// <summary>
        /// Same shape as GetGitHubOrganizations, but for a provider's repositories: items are
        /// emitted one by one, an error is shown as its message, and the sequence ends with no
        /// items.
        /// </summary>
        protected IObservable<GitRemoteRepository> LoadRepositories(GitProvider provider)
        {
            return _teamService.GetRemoteRepositories(provider)
                               .ToObservable()
                               .SelectMany(x => x)
                               .CatchOn(RxSchedulers.MainThreadScheduler)
                               .Catch((Exception e) =>
                                        {
                                            ShowError(e.Message);
                                            return Observable.Empty<GitRemoteRepository>();
                                        });
        }

        /// <summary>
        /// Returns true when the folder exists or once it has been created; any answer other than
        /// No goes on to create it.
        /// </summary>
        private bool CheckIfDestinationExists()
        {
            if (_fileService.DirectoryExists(Destination))
            {
                return true;
            }

            var message = $"The folder '{Destination}' does not exist. Would you like to create it?";
            if (ShowYesOrNo(message) == MessageBoxResult.No)
            {
                return false;
            }

            _fileService.CreateDirectory(Destination);
            return true;
        }

        private void OnBrowse()
        {
            // A cancelled dialog gives null or empty, which leaves Destination unchanged.
            var dialogResult = _dialogService.ShowOpenFolderDialog();
            if (!string.IsNullOrEmpty(dialogResult))
            {
                Destination = dialogResult;
            }
        }
    }
}
