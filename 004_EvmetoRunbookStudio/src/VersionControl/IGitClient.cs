using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with a local Git client.
    /// </summary>
    public interface IGitClient : IDisposable
    {
        /// <summary>
        /// Saving the working directory and the index state <code>WIP</code> on the head branch.
        /// </summary>
        /// <remarks>
        /// This method behaves similiarly to 'git stash'. A stashed state and the working directory will be cleaned so
        /// the working directory matches the latest commit in HEAD.
        /// </remarks>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile details.</param>
        /// <param name="message">The optional comment.</param>
        GitStash AddStash(GitRepository repository, GitProfile profile, string message = null);

        /// <summary>
        /// Applies a stashed state from the stash list to the working directory.
        /// </summary>
        /// <remarks>
        /// This method behaves similiarly to 'git stash apply', in that the stash is not removed from the stashed list.
        /// </remarks>
        /// <param name="repository">The repository.</param>
        /// <param name="index">The index of the stash to checkout. An argument of 0 behaves like checking out the stash at the front of the stash list.</param>
        GitApplyStashStatus ApplyStash(GitRepository repository, int index);

        /// <summary>
        /// Calculates how many non-merged commits there are between this branch and another.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="firstBranch">The first branch to compare.</param>
        /// <param name="secondBranch">The second branch to compare.</param>
        /// <returns>A <see cref="GitHistoryDivergence" /> details the divergence between the branches.</returns>
        GitHistoryDivergence CalculateDivergence(GitRepository repository, GitBranch firstBranch, GitBranch secondBranch);

        /// <summary>
        /// Checks out the specified branch, reference, or SHA.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to checkout.</param>
        /// <returns>The checked out branch.</returns>
        GitBranch Checkout(GitRepository repository, GitBranch branch);

        /// <summary>
        /// Checks out the specified commit.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="commit">The commit to checkout.</param>
        /// <returns>The checked out branch associated with the commit.</returns>
        GitBranch Checkout(GitRepository repository, GitCommit commit);

        /// <summary>
        /// Cherry-picks the specified commit, applies the changes introduced by some existing commits on top of the current HEAD..
        /// </summary>
        /// <param name="repository">the repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="commit">The commit.</param>
        GitCherryPickResult CherryPick(GitRepository repository, GitProfile profile, GitCommit commit);

        /// <summary>
        /// Clones the specified repository.
        /// </summary>
        /// <param name="sourceUri">The source URI.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="credentials">The Azure DevOps Organization credentials.</param>
        GitRepository Clone(Uri sourceUri, string destination, GitHostProfile credentials);

        /// <summary>
        /// Creates a new commit in the repository and marks the previous commit as a parent.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="commitMessage">The commit message.</param>
        /// <param name="isAmending">A value indicating whether the current commit is being amended.</param>
        void Commit(GitRepository repository, GitProfile profile, string commitMessage, bool isAmending = false);

        /// <summary>
        /// Commits the merge.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        void CommitMerge(GitRepository repository, GitProfile profile);

        /// <summary>
        /// Creates an annotated tag on the HEAD commit.
        /// A new tag will be created, as will a new tag reference.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="tagName">The tag name.</param>
        /// <param name="message">The annotated tag message.</param>
        GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string tagName, string message);

        /// <summary>
        /// Creates an annotated tag on the specified commit.
        /// A new tag will be created, as will a new tag reference.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="objectish">The target commit object, which will be peeled down to a commit until it resolves to a commit.</param>
        /// <param name="tagName">The tag name.</param>
        /// <param name="message">The annotated tag message.</param>
        GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string objectish, string tagName, string message);

        /// <summary>
        /// Create a new local branch using the HEAD ref.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branchName">The name of the new branch.</param>
        GitBranch CreateBranch(GitRepository repository, string branchName);

        /// <summary>
        /// Create a new local branch using the specified ref.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branchName">The name of the branch.</param>
        /// <param name="commitId">The ref used to create the new branch.</param>
        GitBranch CreateBranch(GitRepository repository, string branchName, string commitId);

        /// <summary>
        /// Creates a remote in the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remoteName">The name of the remote.</param>
        ///   <param name="uri">The uri of the remote.</param>
        void CreateRemote(GitRepository repository, string remoteName, Uri uri);

        /// <summary>
        /// Creates a lightweight tag on the HEAD commit. A new tag will be created, but a new tag reference will not.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="objectish">The target commit object, which will be peeled down to a commit until it resolves to a commit.</param>
        /// <param name="tagName">The tag name.</param>
        GitTag CreateTag(GitRepository repository, string objectish, string tagName);

        /// <summary>
        /// Removes all changed files, whether staged or unstaged, by bringing the contents of the working tree in line with the index file.
        /// </summary>
        /// <param name="repository">The repository.</param>
        void DiscardAllChanges(GitRepository repository);

        /// <summary>
        /// Discard changes to a single file, by bringing the contents in the working tree in line with the index file.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="file">The file to be discarded.</param>
        void DiscardChanges(GitRepository repository, string file);

        /// <summary>
        /// Removes the stash at the specified location.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="index">The index of the stash to remove. An argument of 0 represents the stash at the front of the stash list.</param>
        void DropStash(GitRepository repository, int index);

        /// <summary>
        /// Fetches updates for the specified remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote to fetch.</param>
        /// <param name="credentials">the optional credentials to fetch.</param>
        void Fetch(GitRepository repository, GitRemote remote, GitHostProfile credentials = null);

        /// <summary>
        /// Forces an update to the specified branch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to update.</param>
        /// <param name="profile">The optional profile.</param>
        void ForcePush(GitRepository repository, GitBranch branch, GitHostProfile profile = null);

        /// <summary>
        /// Get the tree entry target's file contents as a string.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="blobId">The blob OID.</param>
        string GetBlobContentText(GitRepository repository, string blobId);

        /// <summary>
        /// Gets the file status entries for the specified commit.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="commit">The commit to search.</param>
        IList<GitChangeEntry> GetChangesForCommit(GitRepository repository, GitCommit commit);

        /// <summary>
        /// Loads the commit for the specified id.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="commitId">The commit id.</param>
        Optional<GitCommit> GetCommit(GitRepository repository, string commitId);

        /// <summary>
        /// Gets conflict details for the specified file.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="path">The conflicted file path.</param>
        GitConflict GetConflict(GitRepository repository, string path);

        /// <summary>
        /// Gets the last created commit.
        /// </summary>
        /// <param name="repository">The repository.</param>
        Optional<GitCommit> GetLastCommit(GitRepository repository);

        /// <summary>
        /// Get branch which we are merging into.
        /// </summary>
        /// <param name="repository">The repository.</param>
        GitBranch GetMergeHead(GitRepository repository);

        /// <summary>
        /// Hard reset all files back to the committed origin.
        /// </summary>
        /// <param name="repository">The repository.</param>
        void HardReset(GitRepository repository);

        /// <summary>
        /// Inits the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        GitRepository Init(string path);

        /// <summary>
        /// Determines whether the repository is currently merging.
        /// </summary>
        /// <param name="repository">The repository.</param>
        bool IsMerging(GitRepository repository);

        /// <summary>
        /// Determines whether the specified file path is currently tracked.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="filePath">The file path to test.</param>
        bool IsTracked(GitRepository repository, string filePath);

        /// <summary>
        /// Lists the local and remote branches for the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        IList<GitBranch> ListBranches(GitRepository repository);

        /// <summary>
        /// Lists the branches containing the specified commit.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="commit">The commit.</param>
        IList<GitBranch> ListBranchesContainingCommit(GitRepository repository, GitCommit commit);

        /// <summary>
        ///  Return the commits for the specified repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        IList<GitCommit> ListCommits(GitRepository repository);

        /// <summary>
        ///  Return the commits for the specified branch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch.</param>
        IList<GitCommit> ListCommits(GitRepository repository, GitBranch branch);

        /// <summary>
        /// Returns the remotes for the specified repository.
        /// </summary>
        IList<GitRemote> ListRemotes(GitRepository repository);

        /// <summary>
        /// Retrieves the current stashes in the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        IList<GitStash> ListStashes(GitRepository repository);

        /// <summary>
        /// Lists the tags in the current repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        IList<GitTag> ListTags(GitRepository repository);

        /// <summary>
        /// Merges the changes in two trees.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="branch">The branch to merge with.</param>
        /// <returns>The merge status.</returns>
        GitMergeStatus Merge(GitRepository repository, GitProfile profile, GitBranch branch);

        /// <summary>
        /// Opens the repository at the specified path.
        /// </summary>
        /// <param name="path">The repository path.</param>
        GitRepository Open(string path);

        /// <summary>
        /// Applies a stashed state from the stash list to the working directory, and removes it from the stash list.
        /// </summary>
        /// <remarks>
        /// This method behaves similiarly to 'git stash pop', in that the stash is removed from the stashed list.
        /// </remarks>
        /// <param name="repository">The repository.</param>
        /// <param name="index">The index of the stash to checkout. An argument of 0 behaves like checking out the stash at the front of the stash list.</param>
        GitApplyStashStatus PopStash(GitRepository repository, int index);

        /// <summary>
        /// Fetch from and integrate with another repository or a local branch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile.</param>
        /// <param name="mergeStrategy">The merge strategy.</param>
        /// <param name="credentials">The optional credentials.</param>
        MergeResult Pull(GitRepository repository, GitProfile profile, MergeStrategy mergeStrategy, GitHostProfile credentials = null);

        /// <summary>
        /// Pushes the specified branch to the given remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to push.</param>
        /// <param name="credentials">The credentials for the remote.</param>
        void Push(GitRepository repository, GitBranch branch, GitHostProfile credentials = null);

        /// <summary>
        /// Pushes the specified branch to the given remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote.</param>
        /// <param name="tag">The tag to push.</param>
        /// <param name="credentials">The credentials for the remote.</param>
        void Push(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null);

        /// <summary>
        /// Gets the contents of a file as of the specified commit.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="commitId">The commit ID.</param>
        /// <param name="filePath">The file path.</param>
        string ReadFileContent(GitRepository repository, string commitId, string filePath);

        /// <summary>
        /// Removes the specified branch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to remove.</param>
        void RemoveBranch(GitRepository repository, GitBranch branch);

        /// <summary>
        /// Removes the file from the working directory and the index.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="filePath">
        /// The relative path to the file from the repository working folder.
        /// This path is always required to be relative to the repository
        /// and should not be an absolute path.
        /// </param>
        void RemoveFile(GitRepository repository, string filePath);

        /// <summary>
        /// Removes the remote with the specified name from the repository and the config.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote to remove.</param>
        void RemoveRemote(GitRepository repository, GitRemote remote);

        /// <summary>
        /// Removes the branch from the specified remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to remove from the remote.</param>
        /// <param name="authorization">The optional authorization details.</param>
        void RemoveRemoteBranch(GitRepository repository, GitBranch branch, GitHostProfile authorization = null);

        /// <summary>
        /// Removes the tag.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="tag">The tag.</param>
        void RemoveTag(GitRepository repository, GitTag tag);

        /// <summary>
        /// Removes the specified tag from the remote. If a <paramref name="tag" /> argument is specified, the passed-in
        /// <see cref="Tag" />'s target is otherwise excluded from the removal.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="credentials">The optional credentials.</param>
        void RemoveTag(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile credentials = null);

        /// <summary>
        /// Renames the specified branch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="branch">The branch to rename.</param>
        /// <param name="newName">The new branch name.</param>
        GitBranch RenameBranch(GitRepository repository, GitBranch branch, string newName);

        /// <summary>
        /// Renames the specified remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="oldName">The current remote name.</param>
        /// <param name="newName">The new remote name.</param>
        GitRemote RenameRemote(GitRepository repository, string oldName, string newName);

        /// <summary>
        /// Resets the current head to the specified state.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="resetMode">The type of reset operation to perform.</param>
        void Reset(GitRepository repository, ResetMode resetMode);

        /// <summary>
        /// Retrieve the status of the repository and its working directory.
        /// </summary>
        /// <param name="repository">The repository.</param>
        IList<FileStatusEntry> RetrieveStatus(GitRepository repository);

        /// <summary>
        /// Performs a revert.
        /// Reverts the specified commit - generating a new commit that applies the specified patch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile details.</param>
        /// <param name="commit">The commit to revert.</param>
        GitCommit Revert(GitRepository repository, GitProfile profile, GitCommit commit);

        /// <summary>
        /// Performs a revert.
        /// Reverts the specified commit - generating a new commit that applies the specified patch.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="profile">The user profile details.</param>
        /// <param name="branch">The branch to revert.</param>
        GitCommit Revert(GitRepository repository, GitProfile profile, GitBranch branch);

        /// <summary>
        /// Set the current branch's upstream branch.
        /// The tracking information for the current branch is updated to mark the given <paramref name="remoteBranchName" /> as tracking <paramref name="branch" />.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote containing the remote branch name.</param>
        /// <param name="branch">The local branch to track.</param>
        /// <param name="remoteBranchName">The remote branch name to track.</param>
        GitBranch SetUpstreamBranch(GitRepository repository, GitRemote remote, GitBranch branch, string remoteBranchName);

        /// <summary>
        /// Stage the specified file for committing.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="filePath">The file to stage.</param>
        void Stage(GitRepository repository, string filePath);

        /// <summary>
        /// Stages the unstaged files for committing.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="files">The unstaged files to stage.</param>
        void Stage(GitRepository repository, IEnumerable<string> files);

        /// <summary>
        /// Stage all changes for committing.
        /// </summary>
        /// <param name="repository">The repository.</param>
        void StageAll(GitRepository repository);

        /// <summary>
        /// Unstages the specified file.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="path">The path of the file to unstage.</param>
        void Unstage(GitRepository repository, string path);

        /// <summary>
        /// Unstages the items specified in the list.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="files">The list of files to unstage.</param>
        void Unstage(GitRepository repository, ICollection<string> files);

        /// <summary>
        /// Unstage all unstaged changes.
        /// </summary>
        /// <param name="repository">The repository.</param>
        void UnstageAll(GitRepository repository);

        /// <summary>
        /// Updates the specified remote.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="remote">The remote to update.</param>
        /// <param name="newUri">The new URI.</param>
        void UpdateRemote(GitRepository repository, GitRemote remote, Uri newUri);
    }
}
