using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;

namespace Evmeto.RunbookStudio.VersionControl
{
	/// <summary>
	/// Provides an interface for interacting with Git stashes.
	/// </summary>
	public interface IGitStashService : IDisposable
	{
		/// <summary>
		/// Gets the number of active stash items.
		/// </summary>
		int ItemCount { get; }

		/// <summary>
		/// Applies the stash scorresponding to the specified repository index.
		/// If ignoring the stash could cause a conflict.
		/// </summary>
		/// <param name="index">The index of the stash.</param>
		void Apply(int index);

		/// <summary>
		/// Applies the specified stash.
		/// </summary>
		/// <param name="stash">The stash to pop.</param>
		void Apply(GitStash stash);

		/// <summary>
		/// Connects the observable to the Stash list.
		/// </summary>
		/// <param name="predicate">The optional predicate used to filter the list.</param>
		IObservable<IChangeSet<GitStash, string>> Connect(Func<GitStash, bool> predicate = null);

		/// <summary>
		/// Stashes the working directory and the index state <code>WIP</code> on the head branch.
		/// This method behaves similiarly to 'git stash'. A stashed state and the working directory will be cleaned so
		/// the working directory matches the latest commit in HEAD.
		/// </summary>
		/// <param name="message">The optional description.</param>
		GitStash Create(string message = null);

		/// <summary>
		/// Removes the stash for the specified index.
		/// </summary>
		/// <param name="index">The index of the stash.</param>
		void Drop(int index);

		/// <summary>
		/// Removes the specifies stash from the repository.
		/// </summary>
		/// <param name="stash">The stash to remove.</param>
		void Drop(GitStash stash);

		/// <summary>
		/// Loads the stash with the specified index.
		/// </summary>
		/// <param name="index">The stash's index.</param>
		Optional<GitStash> Lookup(int index);

		/// <summary>
		/// Applies a stash for the specified index.
		/// If successful, the stash will be removed after applying.
		/// </summary>
		/// <param name="index">The stash load.</param>
		void Pop(int index);

		/// <summary>
		/// Applies a stashed state from the stash list to the working directory, and removes it from the stash list.
		/// If successful, the stash will be removed after applying.
		/// </summary>
		/// <param name="stash">The stash to pop.</param>
		void Pop(GitStash stash);
	}
}
