/*
 * Declares a disposable service that adds, removes, lists, refreshes and streams favorite
 * activities, with each change keyed by a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IFavoritesService : IDisposable
    {
        /// <summary>
        /// Add takes both module and command names, but Remove below takes only a command name.
        /// </summary>
        void Add(string moduleName, string commandName);

        /// <summary>
        /// The predicate defaults to null, so callers may connect without a filter.
        /// </summary>
        IObservable<IChangeSet<FavoriteActivity, string>> Connect(Func<FavoriteActivity, bool> predicate = null);

        IEnumerable<FavoriteActivity> ListFavourites();

        Task RefreshAsync();

        void Remove(string commandName);
    }
}
