using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;

namespace Evmeto.RunbookStudio.VersionControl
{
	/// <summary>
	/// Provides an interface for interacting with a Git branch.
	/// </summary>
	public interface IGitBranchService : IDisposable
	{
		/// <summary>
		/// Gets the current head branch.
		/// </summary>
		GitBranch Head { get; }

		/// <summary>
		/// Gets the branch details by its name.
		/// </summary>
		/// <param name="name">The name of the branch.</param>
		GitBranch this[string name]
		{
			// Returns the branch itself rather than an Optional, unlike Lookup, which returns None
			// when no branch has the given name. Callers that cannot be sure the name exists
			// should use Lookup instead. The key is the branch name, the same string that keys the
			// Local and Remote caches.
			get;
		}

		/// <summary>
		/// Gets the local set of branches.
		/// </summary>
		IObservableCache<GitBranch, string> Local { get; }

		/// <summary>
		/// Gets the remote set of branches.
		/// </summary>
		IObservableCache<GitBranch, string> Remote { get; }

		/// <summary>
		/// Calculates how many non-merged commits there are between this branch and another.
		/// </summary>
		/// <param name="first">The first branch to compare.</param>
		/// <param name="second">The second branch to compare.</param>
		/// <returns>A <see cref="GitHistoryDivergence" /> details the divergence between the branches.</returns>
		GitHistoryDivergence CalculateDivergence(GitBranch first, GitBranch second);

		/// <summary>
		/// Checks out the specified head branch.
		/// </summary>
		/// <param name="branch">The head branch to checkout.</param>
		GitBranch Checkout(GitBranch branch);

		/// <summary>
		/// Connects the branch service using a builder pattern.
		/// </summary>
		/// <param name="predicate">The predicate used to filter the resulting set.</param>
		IObservable<IChangeSet<GitBranch, string>> Connect(Func<GitBranch, bool> predicate = null);

		/// <summary>
		/// Creates a new branch in the repository.
		/// </summary>
		/// <param name="branchName">The name of the new branch.</param>
		/// <param name="commitId">The object to checkout to after branching.</param>
		GitBranch CreateBranch(string branchName, string commitId);

		/// <summary>
		/// Creates a new branch in the repository.
		/// </summary>
		/// <param name="branchName">The name of the new branch.</param>
		GitBranch CreateBranch(string branchName);

		/// <summary>
		/// Deletes the specified branch.
		/// </summary>
		/// <param name="branch">The branch to delete.</param>
		void Delete(GitBranch branch);

		/// <summary>
		/// Loads the branch with the specified name.
		/// </summary>
		/// <param name="name">The branch name.</param>
		Optional<GitBranch> Lookup(string name);

		/// <summary>
		/// Renames the branch.
		/// </summary>
		/// <param name="branch">The branch to rename.</param>
		/// <param name="newName">The new branch name.</param>
		GitBranch Rename(GitBranch branch, string newName);

		/// <summary>
		/// Set the current branch's upstream branch.
		/// The tracking information for the current branch is updated to mark the given <paramref name="remoteBranchName" /> as tracking <paramref name="branch" />.
		/// </summary>
		/// <param name="remote">The remote containing the remote branch name.</param>
		/// <param name="branch">The local branch to track.</param>
		/// <param name="remoteBranchName">The remote branch name to track.</param>
		GitBranch SetUpstreamBranch(GitRemote remote, GitBranch branch, string remoteBranchName);
	}
}
