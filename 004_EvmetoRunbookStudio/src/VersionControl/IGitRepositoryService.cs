using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;

namespace Evmeto.RunbookStudio.VersionControl
{
	/// <summary>
	/// Provides an interface for interacting with a Git repository.
	/// </summary>
	public interface IGitRepositoryService : IDisposable
	{
		/// <summary>
		/// Gets the list of all connected repositories.
		/// </summary>
		IObservableCache<GitRepository, string> AllRepositories { get; }

		/// <summary>
		/// Adds the specified repository definition to the cache.
		/// </summary>
		/// <param name="repository">The repository definition.</param>
		void AddOrUpdate(GitRepository repository);

		/// <summary>
		/// Looks for a repository with the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		Optional<GitRepository> Lookup(string path);

		/// <summary>
		/// Removes the specified repository from the cache.
		/// This does not remove the saved repository, only the reference in the active list.
		/// </summary>
		/// <param name="repository">The repository definition to remove.</param>
		void Remove(GitRepository repository);

		/// <summary>
		/// Removes all cached repositories which are not pinned.
		/// </summary>
		void RemoveUnpinnedRepositories();
	}
}
