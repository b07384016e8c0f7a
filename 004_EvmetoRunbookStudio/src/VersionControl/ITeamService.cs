using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with the VersionControl Services.
    /// </summary>
    public interface ITeamService : IDisposable
    {
        /// <summary>
        /// Gets or sets the active profile.
        /// </summary>
        GitProfile? ActiveProfile { get; set; }

        /// <summary>
        /// Gets the current active repository.
        /// </summary>
        GitRepository? ActiveRepository { get; }

        /// <summary>
        /// Gets the branch service.
        /// </summary>
        IGitBranchService Branches { get; }

        /// <summary>
        /// Gets the commit service.
        /// </summary>
        IGitChangeService Changes { get; }

        /// <summary>
        /// Gets the file service.
        /// </summary>
        IGitFileService Files { get; }

        /// <summary>
        /// Gets the profiles service.
        /// </summary>
        IGitProfileService Profiles { get; }

        /// <summary>
        /// Gets the remotes service.
        /// </summary>
        IGitRemoteService Remotes { get; }

        /// <summary>
        /// Gets the repositories service.
        /// </summary>
        IGitRepositoryService Repository { get; }

        /// <summary>
        /// Get the stashes service.
        /// </summary>
        IGitStashService Stashes { get; }

        /// <summary>
        /// Gets the tags services.
        /// </summary>
        IGitTagsService Tags { get; }

        /// <summary>
        /// Authenticate a VCS provider.
        /// </summary>
        /// <param name="provider">The hosting provider.</param>
        /// <param name="profile">The host profile to authenticate.</param>
        Task<GitHostProfile?> AuthenticateProvider(GitProvider provider, GitHostProfile profile);

        /// <summary>
        /// Checks out the specified commit.
        /// </summary>
        /// <param name="commit">The commit to checkout.</param>
        GitBranch Checkout(GitCommit commit);

        /// <summary>
        /// Cherry-picks the specified commit.
        /// </summary>
        /// <param name="commit">The commit to cherry-pick.</param>
        /// <returns>The exit status from the cherry pick operation.</returns>
        GitCherryPickResult CherryPick(GitCommit commit);

        /// <summary>
        /// Clones the specified repository.
        /// </summary>
        /// <param name="sourceUri">The source URI.</param>
        /// <param name="destination">The destination.</param>
        Task CloneRepository(Uri sourceUri, string destination);

        /// <summary>
        /// Closes the active git repository.
        /// </summary>
        void CloseRepository();

        /// <summary>
        /// Fetches updates for the specified remote.
        /// </summary>
        /// <param name="remote">The remote to fetch.</param>
        Task FetchAsync(GitRemote remote);

        /// <summary>
        /// Forces an update to the specified branch.
        /// </summary>
        /// <param name="branch">The branch to update.</param>
        Task ForcePushAsync(GitBranch branch);

        /// <summary>
        /// Get the tree entry target's file contents as a string.
        /// </summary>
        /// <param name="blobId">The blob OID.</param>
        string GetBlobContentText(string blobId);

        /// <summary>
        /// Gets the file status entries for the specified commit.
        /// </summary>
        /// <param name="commit">The commit to search.</param>
        IList<GitChangeEntry> GetChangesForCommit(GitCommit commit);

        /// <summary>
        /// Gets the commit from the specified ID, or None if the ID is invalid.
        /// </summary>
        /// <param name="commitId">The ID of the commit to retrieve.</param>
        /// <returns>The commit, or None if the ID is invalid.</returns>
        Optional<GitCommit> GetCommit(string commitId);

        /// <summary>
        /// Gets conflict details for the specified file.
        /// </summary>
        /// <param name="path">The conflicted file path.</param>
        GitConflict GetConflict(string path);

        /// <summary>
        /// Loads the stored credentials for the specified provider.
        /// </summary>
        Optional<GitHostProfile> GetCredentials(GitProvider hostingProvider);

        /// <summary>
        /// Determine the credentials to use based on the provided url.
        /// </summary>
        /// <param name="uri">The URL of the remote.</param>
        Optional<GitHostProfile> GetCredentials(Uri uri);

        /// <summary>
        /// Combines the path of the current repository with the specified relative path.
        /// </summary>
        /// <param name="relativePath">The relative path to the item in the repository.</param>
        string GetFullPath(string relativePath);

        /// <summary>
        /// Loads the merged set of organizations and teams for the authenticated user from GitHub.
        /// </summary>
        Task<IList<GitHubOrganization>> GetGitHubOrganizations();

        /// <summary>
        /// Get branch which we are merging into.
        /// </summary>
        GitBranch GetMergeHead();

        /// <summary>
        /// Load a set of all repositories accessible to the authenticated user.
        /// </summary>
        Task<IList<GitRemoteRepository>> GetRemoteRepositories(GitProvider provider);

        /// <summary>
        /// Creates a new repository in the specified path.
        /// </summary>
        /// <param name="path">The repository path.</param>
        GitRepository InitRepository(string path);

        /// <summary>
        /// Lists the branches containing the specified commit.
        /// </summary>
        /// <param name="commit">The commit.</param>
        IList<GitBranch> ListBranchesContainingCommit(GitCommit commit);

        /// <summary>
        /// Returns the commits for the current repository.
        /// </summary>
        IList<GitCommit> ListCommits();

        /// <summary>
        /// Returns the commits for the current repository and branch.
        /// </summary>
        IList<GitCommit> ListCommits(GitBranch branch);

        /// <summary>
        /// Merges the changes in two trees.
        /// </summary>
        /// <param name="branch">The branch to merge with.</param>
        /// <returns>The merge status.</returns>
        GitMergeStatus Merge(GitBranch branch);

        /// <summary>
        /// Initialises a git repository from the specified path, or populates the RepositoryItem
        /// with the details.
        /// </summary>
        /// <param name="path">The repository path.</param>
        void OpenRepository(string path);

        /// <summary>
        /// Initialises a git repository from the specified path, or populates the RepositoryItem
        /// with the details.
        /// </summary>
        /// <param name="repository">The details of the repository to open.</param>
        /// <exception cref="NotSupportedException"></exception>
        void OpenRepository(GitRepository repository);

        /// <summary>
        /// Pulls the latest commits on the current branch from the remote.
        /// </summary>
        /// <param name="mergeStrategy">The merge behaviour.</param>
        Task<MergeResult> PullAsync(MergeStrategy mergeStrategy = MergeStrategy.Default);

        /// <summary>
        /// Pushes the specified branch to the given remote.
        /// The remote must be set up to track the branch.
        /// </summary>
        /// <param name="branch">The branch to push.</param>
        Task PushAsync(GitBranch branch);

        /// <summary>
        /// Gets the contents of a file as of the specified commit.
        /// </summary>
        /// <param name="commit">The commit to search.</param>
        /// <param name="filePath">The file path.</param>
        string ReadFileContent(GitCommit commit, string filePath);

        /// <summary>
        /// Removes the file from the working directory and the index.
        /// </summary>
        /// <param name="filePath">
        /// The relative path to the file from the repository working folder.
        /// This path is always required to be relative to the repository
        /// and should not be an absolute path.
        /// </param>
        void RemoveFile(string filePath);

        /// <summary>
        /// Removes the git settings for the specified provider.
        /// </summary>
        void RemoveGitAuthentication(GitProvider provider);

        /// <summary>
        /// Resets the current head to the specified state.
        /// </summary>
        /// <param name="resetMode">The type of reset operation to perform.</param>
        void Reset(ResetMode resetMode);

        /// <summary>
        /// Performs a revert.
        /// Reverts the specified commit - generating a new commit that applies the specified patch.
        /// </summary>
        /// <param name="commit">The commit to revert.</param>
        GitCommit Revert(GitCommit commit);

        /// <summary>
        /// Saves the current git settings
        /// to the specified profile.
        /// </summary>
        void SetGitAuthentication(GitHostProfile profile);
    }
}
