/*
 * Keeps favorite activities in an in-memory cache keyed by command name and mirrors that cache to
 * a JSON file in the working directory. The constructor subscribes to the cache so that change
 * sets rewrite the whole file, while Add, Remove and RefreshAsync only touch the cache and rely on
 * that subscription to persist. RefreshAsync reloads the file, drops entries whose module no
 * longer resolves and replaces the cache contents, which writes the filtered list back.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Extensions;
using DynamicData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    public sealed class FavoritesService : IFavoritesService, IDisposable
    {
        private const string FavoritesFile = "EvmetoRunbookStudio-Favorites.json";
        private readonly SourceCache<FavoriteActivity, string> _favorites;
        private readonly CompositeDisposable _cleanUp;
        private readonly IFileService _fileService;
        private readonly IModulesService _modules;

        public FavoritesService(string workingDir, IFileService fileService, IModulesService modules)
        {
            Ensure.String.IsNotNullOrEmpty(workingDir, nameof(workingDir));
            FilePath = Path.Combine(workingDir, FavoritesFile);
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _modules = Ensure.Any.IsNotNull(modules, nameof(modules));
            // Keying on CommandName means two favorites with the same command name from different
            // modules cannot coexist; the later one replaces the earlier.
            _favorites = new SourceCache<FavoriteActivity, string>(x => x.CommandName);

            var refreshObservable = _favorites
                .Connect()
                .DeferUntilLoaded()
                .Subscribe(_ => SaveFavorites());

            _cleanUp = new CompositeDisposable(refreshObservable, _favorites);
        }

        public string FilePath { get; }

        public IObservable<IChangeSet<FavoriteActivity, string>> Connect(Func<FavoriteActivity, bool> predicate = null)
        {
            return _favorites.Connect(predicate);
        }

        public IEnumerable<FavoriteActivity> ListFavourites()
        {
            return _favorites.Items;
        }

        public void Add(string moduleName, string commandName)
        {
            var favourite = new FavoriteActivity(moduleName, commandName);
            Add(favourite);
        }

        public void Remove(string commandName)
        {
            _favorites.Remove(commandName);
        }

        public async Task RefreshAsync()
        {
            // With no file yet, the current cache contents stay untouched.
            if (!_fileService.FileExists(FilePath))
            {
                return;
            }

            await Task.Run(() =>
            {
                var json = _fileService.ReadAllText(FilePath);
                // The Where filter is lazy and runs inside the Edit below, so module lookups
                // happen while the cache is being updated.
                var favourites = json.DeserializeObject<IList<FavoriteActivity>>()
                    .Where(x => _modules.LookupModule(x.ModuleName).HasValue);

                _favorites.Edit(updater =>
                {
                    // Clear and AddOrUpdate inside one Edit emit a single change set, so the file
                    // is written once rather than once per entry.
                    updater.Clear();
                    updater.AddOrUpdate(favourites);
                });
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        public void Add(FavoriteActivity favorite)
        {
            _favorites.AddOrUpdate(favorite);
        }

        private void SaveFavorites()
        {
            string content = _favorites.Items.SerializeObject();
            _fileService.WriteAllText(FilePath, content);
        }
    }
}
