/*
 * Manages git work for one active repository and one active git profile, and manages the stored
 * credentials used to reach remote hosts. The constructor builds a single GitClient and shares it
 * with the branch, change, remote, stash, file and tag sub-services, while repository and profile
 * data come from the database through the context factory. Reactive subscriptions write the active
 * repository path and profile name back to ITeamSettings, and clear the active repository when it
 * leaves the repository collection. InitializeAsync must run after construction to load
 * repositories and restore the saved selection. Most git operations throw unless an active
 * repository is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core;

/// <summary>
/// Credentials are looked up either by provider, matching ProfileName to the enum's description, or
/// by URL, matching host names.
/// </summary>
public class TeamService : ReactiveObject, ITeamService
{
    private readonly IDbContextFactory<MainDbContext> _dbContextFactory;
    private readonly GitBranchService _branchService;
    private readonly GitChangeService _changeService;
    /// <summary>
    /// Holds the repository-collection subscription and the sub-services listed in the constructor,
    /// so Dispose releases them together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;
    private readonly IFileService _fileService;
    private readonly GitClient _gitClient;
    private readonly GitFileService _gitFileService;
    private readonly GitProfilesService _profileService;
    private readonly GitRemoteService _remoteService;
    private readonly GitRepositoryService _repositoryService;
    private readonly ITeamSettings _settings;
    private readonly GitStashService _stashService;
    private readonly GitTagsService _tagService;

    private GitProfile _activeProfile;

    private GitRepository _activeRepository;

    public GitProfile ActiveProfile
    {
        get => _activeProfile;
        // RaiseAndSetIfChanged notifies only when the value differs, and those notifications feed
        // the WhenAnyValue subscriptions in the constructor.
        set => this.RaiseAndSetIfChanged(ref _activeProfile, value);
    }

    public GitRepository ActiveRepository
    {
        get => _activeRepository;
        set => this.RaiseAndSetIfChanged(ref _activeRepository, value);
    }

    public TeamService(IFileService fileService, ITeamSettings settings, IDbContextFactory<MainDbContext> dbContextFactory)
    {
        _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));
        _settings = EnsureArg.IsNotNull(settings, nameof(settings));
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);
        // Created before the sub-services because most of them receive this same client.
        _gitClient = new GitClient(_fileService);
        _branchService = new GitBranchService(this, _gitClient);
        _changeService = new GitChangeService(this, _gitClient);
        _repositoryService = new GitRepositoryService(fileService, dbContextFactory);
        _profileService = new GitProfilesService(dbContextFactory);
        _remoteService = new GitRemoteService(this, _gitClient);
        _stashService = new GitStashService(this, _gitClient);
        _gitFileService = new GitFileService(this, _fileService, _gitClient);
        _tagService = new GitTagsService(this, _gitClient);

        // On every change to the repository collection, the active repository is cleared if it is
        // no longer contained in it. Contains relies on GitRepository equality, so removing the
        // open repository from the collection closes it.
        var repoSubscription = _repositoryService.AllRepositories.Connect()
            .ToCollection()
            .Subscribe(repos =>
            {
                if (!repos.Contains(ActiveRepository))
                {
                    ActiveRepository = null;
                }
            });
        // Skip(1) drops the value WhenAnyValue emits on subscription. Without it, construction
        // would overwrite the saved repository path with an empty string before InitializeAsync
        // reads it.
        this.WhenAnyValue(x => x.ActiveRepository)
            .Skip(1)
            .Select(x => x?.Path ?? string.Empty)
            .Subscribe(x => settings.ActiveTeamRepository = x);
        // Skip(1) keeps the saved profile name intact until InitializeAsync reads it. After that,
        // each profile change reaches the change service and is saved by name, or as null.
        this.WhenAnyValue(x => x.ActiveProfile)
            .Skip(1)
            .Subscribe(x =>
            {
                _changeService.Profile = x;
                settings.ActiveTeamProfile = x?.ProfileName;
            });

        // Dispose releases everything in this collection.
        _cleanUp = new CompositeDisposable
        {
            repoSubscription,
            _branchService,
            _changeService,
            _repositoryService,
            _profileService,
            _tagService,
            _gitClient
        };
    }

    /// <inheritdoc/>
    public async Task<GitHostProfile> AuthenticateProvider(GitProvider provider, GitHostProfile profile)
    {
        // GetGitProviderClient throws for unsupported providers before anything is written.
        // Otherwise the profile returned by Connect, not the one passed in, is saved and returned.
        ArgumentNullException.ThrowIfNull(profile);
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        var updatedProfile = await GetGitProviderClient(provider, profile).Connect();
        dbContext.GitHostProfile.Update(updatedProfile);
        await dbContext.SaveChangesAsync();

        return updatedProfile;
    }

    /// <inheritdoc />
    public IGitBranchService Branches => _branchService;

    /// <inheritdoc />
    public IGitChangeService Changes => _changeService;

    /// <inheritdoc />
    public GitBranch Checkout(GitCommit commit)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.Checkout(ActiveRepository, commit);
    }

    /// <inheritdoc />
    public GitCherryPickResult CherryPick(GitCommit commit)
    {
        // The profile is checked before the repository, so when both are missing the missing
        // profile is reported.
        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        ThrowIfActiveRepositoryIsNull();

        return _gitClient.CherryPick(ActiveRepository, profile, commit);
    }

    public async Task CloneRepository(Uri sourceUri, string destination)
    {
        // Cloning runs on the thread pool. Credentials come from the stored profile whose host
        // matches sourceUri, and the clone throws when none matches. The new repository is added
        // to the collection but not made active.
        var repo = await Task.Run(() =>
        {
            var profile = GetCredentials(sourceUri)
                .ValueOrThrow(() => new VersionControlException("No profile has been selected"));

            return _gitClient.Clone(sourceUri, destination, profile);
        });

        Repository.AddOrUpdate(repo);
    }

    /// <inheritdoc />
    public void CloseRepository() => ActiveRepository = null;

    /// <inheritdoc />
    public Task FetchAsync(GitRemote remote)
    {
        return Task.Run(() =>
        {
            ThrowIfActiveRepositoryIsNull();
            // ValueOrDefault lets a remote with no matching stored profile still be fetched,
            // passing a null profile. The guard runs inside the task, so its exception surfaces
            // through the returned task.
            var profile = GetCredentials(remote).ValueOrDefault();
            _gitClient.Fetch(ActiveRepository, remote, profile);
        });
    }

    /// <inheritdoc />
    public IGitFileService Files => _gitFileService;

    /// <inheritdoc />
    public Task ForcePushAsync(GitBranch branch)
    {
        return Task.Run(() =>
        {
            ThrowIfActiveRepositoryIsNull();
            // The branch's RemoteName must exist in Remotes, otherwise RemoteNotFoundException is
            // thrown before any push.
            var remoteName = Ensure.Any.IsNotNull(branch, nameof(branch)).RemoteName;
            var remote = Remotes.Lookup(remoteName).ValueOrThrow(() => TeamExceptionFactory.RemoteNotFoundException(remoteName));
            var profile = GetCredentials(remote).ValueOrDefault();
            _gitClient.ForcePush(ActiveRepository, branch, profile);
        });
    }

    /// <inheritdoc />
    public string GetBlobContentText(string blobId)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.GetBlobContentText(ActiveRepository, blobId);
    }

    /// <inheritdoc />
    public IList<GitChangeEntry> GetChangesForCommit(GitCommit commit)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.GetChangesForCommit(ActiveRepository, commit);
    }

    /// <inheritdoc />
    public Optional<GitCommit> GetCommit(string commitId)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.GetCommit(ActiveRepository, commitId);
    }

    public GitConflict GetConflict(string path)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.GetConflict(ActiveRepository, path);
    }

    /// <inheritdoc />
    public Optional<GitHostProfile> GetCredentials(GitProvider hostingProvider)
    {
        // Matches the stored profile whose ProfileName equals the provider enum's description. The
        // query runs immediately, so the entity is loaded before the context is disposed. When
        // nothing matches, FirstOrDefault's null is converted implicitly to the returned Optional.
        var providerName = EnumHelper.GetDescription(hostingProvider);
        using var dbContext = _dbContextFactory.CreateDbContext();

#pragma warning disable IDE0305 // Simplify collection initialization
        return dbContext.GitHostProfile
            .FirstOrDefault(x => x.ProfileName == providerName);
#pragma warning restore IDE0305 // Simplify collection initialization
    }

    /// <inheritdoc />
    public Optional<GitHostProfile> GetCredentials(Uri uri)
    {
        Ensure.Any.IsNotNull(uri, nameof(uri));
        var repoHost = GetCleanedUriString(uri);

        using var dbContext = _dbContextFactory.CreateDbContext();
#pragma warning disable IDE0305 // Simplify collection initialization
        // All profiles are loaded with ToList because the UriBuilder parsing below cannot run in
        // the database query. Descending name order means that when several profiles share a host,
        // the one with the greatest ProfileName wins.
        var validProfile =
            dbContext.GitHostProfile.ToList()
                .OrderByDescending(profile => profile.ProfileName)
                .FirstOrDefault(profile =>
                {
                    // UriBuilder accepts a bare host such as "github.com" by adding a default
                    // scheme, so its host still compares equal to "github.com" from a full URL,
                    // ignoring case.
                    var ub = new UriBuilder(profile.HostDomain);
                    var profileHost = GetCleanedUriString(ub.Uri);

                    return repoHost.Equals(profileHost, StringComparison.OrdinalIgnoreCase);
                });
#pragma warning restore IDE0305 // Simplify collection initialization

        return validProfile;
    }

    /// <inheritdoc />
    public string GetFullPath(string relativePath)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(relativePath, nameof(relativePath));

        // Git-style forward slashes become backslashes before combining. For example,
        // "docs/run.md" under C:\repo gives C:\repo\docs\run.md.
        return System.IO.Path.Combine(ActiveRepository.Path, relativePath.Replace("/", "\\"));
    }

    /// <inheritdoc />
    public async Task<IList<GitHubOrganization>> GetGitHubOrganizations()
    {
        // Organizations are read only with the GitHub Enterprise profile, and the call throws if
        // that provider has no stored credentials.
        var serverCredentials = GetCredentials(GitProvider.GitHubEnterprise)
            .ValueOrThrow(() => TeamExceptionFactory.AuthenticationNotFoundException("GitHub Enterprise"));
        var client = new GitHubClient(serverCredentials);

        return await client.GetOrganizationsForUser();
    }

    /// <inheritdoc />
    public GitBranch GetMergeHead()
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.GetMergeHead(ActiveRepository);
    }

    /// <inheritdoc />
    public async Task<IList<GitRemoteRepository>> GetRemoteRepositories(GitProvider provider)
    {
        var profile = GetCredentials(provider)
            .ValueOrThrow(() => TeamExceptionFactory.ProviderNotAuthenticatedException(provider));
        return await GetGitProviderClient(provider, profile).GetAllRepositories();
    }

    /// <inheritdoc />
    public GitRepository InitRepository(string path)
    {
        // The initialised repository is registered in the collection but does not become the
        // active one.
        var repository = _gitClient.Init(path);
        Repository.AddOrUpdate(repository);

        return repository;
    }

    /// <inheritdoc />
    public IList<GitBranch> ListBranchesContainingCommit(GitCommit commit)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.ListBranchesContainingCommit(ActiveRepository, commit);
    }

    /// <inheritdoc />
    public IList<GitCommit> ListCommits(GitBranch branch)
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.ListCommits(ActiveRepository, branch);
    }

    /// <inheritdoc />
    public IList<GitCommit> ListCommits()
    {
        ThrowIfActiveRepositoryIsNull();
        return _gitClient.ListCommits(ActiveRepository);
    }

    /// <inheritdoc />
    public GitMergeStatus Merge(GitBranch branch)
    {
        ThrowIfActiveRepositoryIsNull();
        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        return _gitClient.Merge(ActiveRepository, profile, branch);
    }

    /// <inheritdoc />
    public void OpenRepository(string path)
    {
        try
        {
            // Opening a LibGit2Sharp repository serves only as a check that the path holds a git
            // repository. It is disposed at once, and a failure is wrapped by the catch below.
            using var repo = new LibGit2Sharp.Repository(path);

            // An existing entry is reused so its stored data is kept. Otherwise a new one is named
            // after the last path segment, for example "runbooks" for C:\work\runbooks.
            var loadedRepository =
                _repositoryService.Lookup(path).ValueOr(() => new GitRepository(System.IO.Path.GetFileName(path), path));

            // LastOpened is set in UTC before AddOrUpdate, so the saved entry records this
            // opening.
            loadedRepository.LastOpened = DateTimeOffset.UtcNow;

            Repository.AddOrUpdate(loadedRepository);
            ActiveRepository = loadedRepository;
        }
        catch (Exception e)
        {
            throw TeamExceptionFactory.OpenRepositoryException(e);
        }
    }

    /// <inheritdoc />
    public void OpenRepository(GitRepository repository)
    {
        try
        {
            // The null check sits inside the try, so a null argument is also reported as an
            // OpenRepositoryException.
            Ensure.Any.IsNotNull(repository);
            using var repo = new LibGit2Sharp.Repository(repository.Path);

            repository.LastOpened = DateTimeOffset.UtcNow;

            Repository.AddOrUpdate(repository);

            ActiveRepository = repository;
        }
        catch (Exception e)
        {
            throw TeamExceptionFactory.OpenRepositoryException(e);
        }
    }

    /// <inheritdoc />
    public IGitProfileService Profiles => _profileService;

    /// <inheritdoc />
    public Task<MergeResult> PullAsync(MergeStrategy mergeStrategy = MergeStrategy.Default)
    {
        return Task.Run(() =>
        {
            ThrowIfActiveRepositoryIsNull();
            // Pull needs a current head branch and an active profile. Credentials come from the
            // head's remote, and GetCredentials(GitBranch) throws if that remote is not in
            // Remotes.
            var head = Branches.Head ?? throw new VersionControlException("Branch does not have a head");
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
            var credentials = GetCredentials(head).ValueOrDefault();
            return _gitClient.Pull(ActiveRepository, profile, mergeStrategy, credentials);
        });
    }

    /// <inheritdoc />
    public Task PushAsync(GitBranch branch)
    {
        return Task.Run(() =>
        {
            ThrowIfActiveRepositoryIsNull();
            Ensure.Any.IsNotNull(branch, nameof(branch));

            var remoteName = Ensure.Any.IsNotNull(branch, nameof(branch)).RemoteName;
            var remote = Remotes.Lookup(remoteName)
                .ValueOrThrow(() => TeamExceptionFactory.RemoteNotFoundException(remoteName));
            var profile = GetCredentials(remote).ValueOrDefault();
            _gitClient.Push(ActiveRepository, branch, profile);
        });
    }

    /// <inheritdoc />
    public string ReadFileContent(GitCommit commit, string path)
    {
        // The commit is checked before the repository, so a null commit is reported even when no
        // repository is open.
        Ensure.Any.IsNotNull(commit, nameof(commit));
        ThrowIfActiveRepositoryIsNull();

        return _gitClient.ReadFileContent(ActiveRepository, commit.Id, path);
    }

    /// <inheritdoc />
    public IGitRemoteService Remotes => _remoteService;

    /// <inheritdoc />
    public void RemoveFile(string filePath)
    {
        ThrowIfActiveRepositoryIsNull();
        _gitClient.RemoveFile(ActiveRepository, filePath);
    }

    /// <inheritdoc />
    public void RemoveGitAuthentication(GitProvider provider)
    {
        // Nothing happens when no profile is stored for the provider. Otherwise the profile,
        // loaded in a different context, is attached to this context by Remove and deleted.
        var profileOption = GetCredentials(provider);

        if (!profileOption.HasValue)
        {
            return;
        }

        using var dbContext = _dbContextFactory.CreateDbContext();
        dbContext.GitHostProfile.Remove(profileOption.Value);
        dbContext.SaveChanges();
    }

    /// <inheritdoc />
    public IGitRepositoryService Repository => _repositoryService;

    /// <inheritdoc />
    public void Reset(ResetMode resetMode)
    {
        ThrowIfActiveRepositoryIsNull();
        _gitClient.Reset(ActiveRepository, resetMode);
    }

    /// <inheritdoc />
    public GitCommit Revert(GitCommit commit)
    {
        ThrowIfActiveRepositoryIsNull();
        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        return _gitClient.Revert(ActiveRepository, profile, commit);
    }

    /// <inheritdoc />
    public void SetGitAuthentication(GitHostProfile profile)
    {
        // Update attaches the given profile to a fresh context, and SaveChanges writes it.
        Ensure.Any.IsNotNull(profile);

        using var dbContext = _dbContextFactory.CreateDbContext();
        dbContext.GitHostProfile.Update(profile);
        dbContext.SaveChanges();
    }

    /// <inheritdoc />
    public IGitStashService Stashes => _stashService;

    /// <inheritdoc />
    public IGitTagsService Tags => _tagService;

    /// <inheritdoc />
    public void Dispose()
    {
        // Only the objects collected in _cleanUp are disposed here.
        _cleanUp.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Resolves credentials by the host of the remote's URL.
    /// </summary>
    public Optional<GitHostProfile> GetCredentials(GitRemote remote)
    {
        Ensure.Any.IsNotNull(remote, nameof(remote));
        return GetCredentials(remote.Url);
    }

    /// <summary>
    /// Resolves the branch's remote by name and then matches by its URL host. It throws when the
    /// remote is unknown rather than returning an empty result.
    /// </summary>
    public Optional<GitHostProfile> GetCredentials(GitBranch branch)
    {
        Ensure.Any.IsNotNull(branch, nameof(branch));
        var remoteName = branch.RemoteName;
        var remote = Remotes.Lookup(remoteName)
            .ValueOrThrow(() => TeamExceptionFactory.RemoteNotFoundException(remoteName));
        return GetCredentials(remote.Url);
    }

    public async Task InitializeAsync()
    {
        // Repositories are loaded first, so OpenRepository below finds the stored entry for the
        // saved path instead of creating a new one.
        await _repositoryService.InitializeAsync();

        var activeProfileName = _settings.ActiveTeamProfile;
        // A saved name that matches no profile leaves ActiveProfile null. Only an empty or missing
        // name falls back to DefaultProfile. Setting the property also writes the name back
        // through the subscription.
        ActiveProfile = !activeProfileName.IsNullOrEmpty() ? _profileService.Lookup(activeProfileName)
            .ValueOrDefault() : _profileService.DefaultProfile;

        var activeRepositoryPath = _settings.ActiveTeamRepository;

        // The saved repository is reopened only if its directory still exists. Errors from
        // OpenRepository still propagate, wrapped.
        if (!string.IsNullOrEmpty(activeRepositoryPath) &&
            _fileService.DirectoryExists(activeRepositoryPath))
        {
            OpenRepository(activeRepositoryPath);
        }
    }

    public GitCommit Revert(GitBranch branch)
    {
        ThrowIfActiveRepositoryIsNull();
        var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
        return _gitClient.Revert(ActiveRepository, profile, branch);
    }

    /// <summary>
    /// This guard is called first by the repository-bound operations, and inside the task for the
    /// async ones.
    /// </summary>
    protected void ThrowIfActiveRepositoryIsNull()
    {
        if (ActiveRepository is null)
        {
            throw new VersionControlException("You must select a repository.");
        }
    }

    internal static string GetCleanedUriString(Uri value) =>
        value
            .GetComponents(UriComponents.Host, UriFormat.Unescaped)
            .TrimEnd("/\\".ToCharArray());

    /// <summary>
    /// GitHub and GitHub Enterprise share one client type that is built from the profile. Any other
    /// provider, apart from Azure DevOps, throws with the profile's name.
    /// </summary>
    private static IGitHostClient GetGitProviderClient(GitProvider provider, GitHostProfile profile)
    {
        switch (provider)
        {
            case GitProvider.AzureDevOps:
                return new AzureDevopsClient(profile);
            case GitProvider.GitHub:
            case GitProvider.GitHubEnterprise:
                return new GitHubClient(profile);
            default:
                throw TeamExceptionFactory.ProviderNotSupportedException(profile.ProfileName);
        }
    }
}
