/*
 * Backs a dialog that creates a new Git repository from a destination folder, a repository name, a
 * chosen profile and optional .gitignore and README files. Destination and name edits are
 * throttled and combined into a preview path. Picking a profile writes it back to the team service
 * as the active profile. On save, the folder is confirmed or created, the repository is
 * initialized, the optional files are written into it, and then it is opened and everything is
 * staged and committed as "Initial Commit".
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using FluentResults;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators.VersionControl;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class InitGitRepositoryViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// One validator instance is shared by every dialog; DoValidate runs it against this view
    /// model's properties.
    /// </summary>
    private static readonly InitGitRepositoryValidator Validator = new();

    private readonly ReadOnlyObservableCollection<GitProfile> _profiles;
    private readonly ObservableAsPropertyHelper<string> _fullPath;
    private readonly IFileService _fileService;
    private readonly ITeamService _teamService;
    private readonly CompositeDisposable _cleanup = [];
    private bool _includeGitIgnore;
    private bool _includeReadme;
    private GitProfile? _profile;
    private string _destination = string.Empty;
    private string _repositoryName = string.Empty;

    public InitGitRepositoryViewModel(IDialogService dialogService,
                                      IFileService fileService,
                                      IMessageService messageService,
                                      ITeamService teamService)
        : base(messageService)
    {
        _fileService = EnsureArg.IsNotNull(fileService);
        _teamService = EnsureArg.IsNotNull(teamService);
        _= EnsureArg.IsNotNull(dialogService);

        // On each change set from the service's profile list (delivered on the main thread),
        // Profile is reset to the service's active profile, so the selection follows the service
        // when profiles change.
        _teamService.Profiles.Connect()
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Bind(out _profiles)
                    .Subscribe(_ => Profile = _teamService.ActiveProfile)
                    .DisposeWith(_cleanup);

        // Opens the folder picker at the current Destination and returns the chosen folder, or
        // null or empty when nothing is picked.
        Browse = ReactiveCommand.Create(() => dialogService.ShowOpenFolderDialog(Destination));

        // Only a non-empty result replaces Destination, so cancelling the picker keeps whatever
        // was typed.
        Browse.WhereNotNullOrEmpty()
              .BindTo(this, x => x.Destination);

        // Skip(1) drops the value WhenAnyValue emits on subscription, so only later changes to
        // Profile are pushed to the team service as ActiveProfile.
        this.WhenAnyValue(x => x.Profile)
            .Skip(1)
            .BindTo(_teamService, x => x.ActiveProfile);

        var repoName = this.WhenAnyValue(x => x.RepositoryName)
                           .ThrottleUserInput();

        var destination = this.WhenAnyValue(x => x.Destination)
                              .ThrottleUserInput();

        // Emits once both throttled streams have a value, on the main thread. For example,
        // Destination "C:\Repos" with name "Runbooks" gives the full path "C:\Repos\Runbooks", and
        // an empty value in either gives an empty string.
        _fullPath = destination.CombineLatest(repoName, SafeBuildPath)
                               .ToProperty(this, x => x.FullPath, scheduler: RxSchedulers.MainThreadScheduler);
    }

    /// <summary>
    /// Open the folder browser dialog.
    /// </summary>
    [NoChangeTracking]
    public ReactiveCommand<Unit, string?> Browse { get; }

    /// <summary>
    /// The destination folder.
    /// </summary>
    public string Destination
    {
        get => _destination;
        set => this.RaiseAndSetIfChanged(ref _destination, value);
    }

    /// <summary>
    /// The full, expanded path to the new repo. This path is only updated after a short delay
    /// to avoid rapid updates as the user types.
    /// </summary>
    [NoChangeTracking]
    // ReSharper disable once UnusedMember.Global
    public string FullPath => _fullPath.Value;

    /// <summary>
    /// Include a .gitignore file in the new repository.
    /// </summary>
    public bool IncludeGitIgnore
    {
        get => _includeGitIgnore;
        set => this.RaiseAndSetIfChanged(ref _includeGitIgnore, value);
    }

    /// <summary>
    /// Include a README.md file in the new repository.
    /// </summary>
    public bool IncludeReadme
    {
        get => _includeReadme;
        set => this.RaiseAndSetIfChanged(ref _includeReadme, value);
    }

    /// <summary>
    /// The Profile associated with the new repository.
    /// </summary>
    public GitProfile? Profile
    {
        get => _profile;
        set => this.RaiseAndSetIfChanged(ref _profile, value);
    }

    /// <summary>
    /// The list of profiles available to use.
    /// </summary>
    [NoChangeTracking]
    public ReadOnlyObservableCollection<GitProfile> Profiles => _profiles;

    /// <summary>
    /// The name of the new repository.
    /// </summary>
    public string RepositoryName
    {
        get => _repositoryName;
        set => this.RaiseAndSetIfChanged(ref _repositoryName, value);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _cleanup.Dispose();
    }

    protected override async Task DoSave()
    {
        // If the folder is missing and the user declines to create it, the save ends with a
        // SaveCancelled failure and no repository is created.
        if (!CheckIfDestinationExists())
        {
            Result = Result.Fail(SaveCancelled.Instance);
            return;
        }

        // FullPath is the throttled value and may lag typing, so the path is rebuilt here from
        // Destination and RepositoryName.
        var fullPath = SafeBuildPath(Destination, RepositoryName);
        // The repository is initialized before the optional files are written, and opened only
        // afterwards, so StageAll picks up the new .gitignore and README in the first commit.
        _teamService.InitRepository(fullPath);

        if (IncludeGitIgnore)
        {
            await CreateGitIgnoreFile();
        }

        if (IncludeReadme)
        {
            await CreateReadmeFile();
        }

        _teamService.OpenRepository(fullPath);

        _teamService.Changes.StageAll();
        // Commits everything staged above as the first commit of the new repository.
        _teamService.Changes.Commit("Initial Commit", false);
    }

    protected override async Task<ValidationResult> DoValidate() => await Validator.ValidateAsync(this);

    private bool CheckIfDestinationExists()
    {
        if (_fileService.DirectoryExists(Destination))
        {
            return true;
        }

        var message = $"The folder '{Destination}' does not exist. Would you like to create it?";

        // Only an explicit No stops the save; any other answer falls through and creates the
        // folder.
        if (ShowYesOrNo(message) == System.Windows.MessageBoxResult.No)
        {
            return false;
        }

        _fileService.CreateDirectory(Destination);
        return true;
    }

    private async Task CreateGitIgnoreFile()
    {
        var path = Path.Combine(SafeBuildPath(Destination, RepositoryName), ".gitignore");
        // The .gitignore text is read from a template bundled as an application content file.
        var contents = await _fileService.ReadContentFileAsync(new Uri("/Runbook.gitignore", UriKind.Relative));
        _fileService.WriteAllText(path, contents);
    }

    private async Task CreateReadmeFile()
    {
        await Task.Run(() =>
        {
            var path = Path.Combine(SafeBuildPath(Destination, RepositoryName), "README.md");
            // For a repository named "Runbooks" the README holds "# Runbooks " followed by a
            // newline.
            var contents = $"# {RepositoryName} {Environment.NewLine}";
            _fileService.WriteAllText(path, contents);
        });
    }

    /// <summary>
    /// Returns an empty string when either part is null or empty, so the throttled preview shows
    /// nothing until both are filled. Otherwise it joins the parts and resolves them to an absolute
    /// path.
    /// </summary>
    private static string SafeBuildPath(string? folder, string? name)
    {
        if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }

        return Path.GetFullPath(Path.Combine(folder, name));
    }
}
