using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with git configuration profiles.
    /// </summary>
    public interface IGitProfileService : IDisposable
    {
        /// <summary>
        /// Gets the number of current profiles.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the current items in the list's cache.
        /// </summary>
        IReadOnlyList<GitProfile> Current { get; }

        /// <summary>
        /// Adds a new profile or updates an existing one.
        /// </summary>
        /// <param name="item">The profile to add.</param>
        void AddOrUpdate(GitProfile item);

        /// <summary>
        /// Connects the profiles using a builder pattern.
        /// </summary>
        /// <param name="predicate">The predicate used to filter the resulting set.</param>
        IObservable<IChangeSet<GitProfile, string>> Connect(Func<GitProfile, bool> predicate = null);

        /// <summary>
        /// Loads the profile with the specified name.
        /// </summary>
        /// <param name="profileName">The name of the profile.</param>
        Optional<GitProfile> Lookup(string profileName);

        /// <summary>
        /// Loads the first matching profile from its username and email.
        /// </summary>
        /// <param name="userName">The username.</param>
        /// <param name="email">The email.</param>
        Optional<GitProfile> Lookup(string userName, string email);

        /// <summary>
        /// Removes the profile from the list.
        /// The actual physical file is not removed, this simply removes
        /// this file from the current list and all bindings.
        /// </summary>
        /// <param name="profile">The profile to remove.</param>
        void Remove(GitProfile profile);

        /// <summary>
        /// Creates a Watcher on the specified item.
        /// </summary>
        /// <param name="profileName">The name of the profile to watch.</param>
        IObservable<Change<GitProfile, string>> Watch(string profileName);
    }
}
