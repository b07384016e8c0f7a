using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with Git remotes.
    /// </summary>
    public interface IGitRemoteService
    {
        /// <summary>
        /// Gets the number of current items.
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        /// Add or update a Git Remote.
        /// </summary>
        /// <param name="remote">The remote to save.</param>
        void AddOrUpdate(GitRemote remote);

        /// <summary>
        /// Watches the list as changesets as they occur.
        /// </summary>
        /// <param name="predicate">The optional filtering predicate.</param>
        IObservable<IChangeSet<GitRemote, string>> Connect(Func<GitRemote, bool> predicate = null);

        /// <summary>
        /// Get all items as an enumerable list.
        /// </summary>
        IEnumerable<GitRemote> ListItems();

        /// <summary>
        /// Get aa GitRemote by name.
        /// </summary>
        /// <param name="name">The name of the remote.</param>
        Optional<GitRemote> Lookup(string name);

        /// <summary>
        /// Remove an item from the list.
        /// </summary>
        /// <param name="remote">The list to remove.</param>
        void Remove(GitRemote remote);

        /// <summary>
        /// Rename an item in the list.
        /// </summary>
        /// <param name="remote">The list to rename.</param>
        /// <param name="newName">The new name.</param>
        void Rename(GitRemote remote, string newName);
    }
}
