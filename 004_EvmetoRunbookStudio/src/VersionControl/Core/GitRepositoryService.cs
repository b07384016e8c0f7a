/*
 * Tracks known local Git repositories in a cache keyed by folder path and backed by the
 * GitRepositories table. InitializeAsync loads the stored rows and deletes those whose folder is
 * gone. AddOrUpdate and Remove write to the database first and then to the cache. A timer started
 * in the constructor calls Refresh every second on the task pool, removing repositories whose
 * folder has disappeared. Dispose stops the timer and disposes the cache.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;
using NLog;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitRepositoryService : IGitRepositoryService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly CompositeDisposable _cleanUp;
    private readonly SourceCache<GitRepository, string> _cache;
    private readonly IDbContextFactory<MainDbContext> _dbContextFactory;
    private readonly IFileService _fileService;

    public GitRepositoryService(IFileService fileService, IDbContextFactory<MainDbContext> dbContextFactory)
    {
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);
        _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));

        _cache = new SourceCache<GitRepository, string>(x => x.Path);
        // Consumers get a read-only view, so only this class edits _cache.
        AllRepositories = _cache.AsObservableCache();

        // The first tick comes one second after construction, so Refresh can run before
        // InitializeAsync has filled the cache. In that case it finds nothing to remove.
        var timerSubscription = Observable
            .Interval(TimeSpan.FromSeconds(1), RxSchedulers.TaskpoolScheduler)
            .Do(_ => Refresh())
            .Subscribe();

        _cleanUp = new CompositeDisposable(_cache, AllRepositories, timerSubscription);
    }
    public IObservableCache<GitRepository, string> AllRepositories { get; }

    public async Task InitializeAsync()
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        var repositories = await dbContext.GitRepositories.ToListAsync();
        var removedRepository = false;

        foreach (var repo in repositories)
        {
            if (_fileService.DirectoryExists(repo.Path))
            {
                _cache.AddOrUpdate(repo);
            }
            else
            {
                dbContext.GitRepositories.Remove(repo);
                removedRepository = true;
            }
        }

        // Saves once for all deletions, and skips the round trip when every stored folder still
        // exists.
        if (removedRepository)
        {
            await dbContext.SaveChangesAsync();
        }
    }

    public void AddOrUpdate(GitRepository repository)
    {
        EnsureArg.IsNotNull(repository, nameof(repository));

        using var dbContext = _dbContextFactory.CreateDbContext();
        dbContext.GitRepositories.Update(repository);
        dbContext.SaveChanges();
        _cache.AddOrUpdate(repository);
    }

    public Optional<GitRepository> Lookup(string path)
    {
        EnsureArg.IsNotNullOrEmpty(path);
        return _cache.Lookup(path);
    }

    public void Remove(GitRepository repository)
    {
        // Only RunbookStudioException is caught here, so other exception types reach the caller;
        // Refresh wraps each call for that reason.
        try
        {
            EnsureArg.IsNotNull(repository, nameof(repository));

            using (var dbContext = _dbContextFactory.CreateDbContext())
            {
                dbContext.GitRepositories.Remove(repository);
                dbContext.SaveChanges();
                _cache.Remove(repository);
            }
        }
        catch (RunbookStudioException ex)
        {
            Logger.Warn("Failed to refresh repository cache. " + ex.Message);
        }
    }

    public void RemoveUnpinnedRepositories()
    {
        // ToList takes a snapshot first, because Remove edits the cache being enumerated.
        var unpinned = _cache.Items.Where(x => !x.IsPinned).ToList();
        foreach (var repo in unpinned)
        {
            Remove(repo);
        }
    }

    private void Refresh()
    {
        // A snapshot is taken for the same reason, and each repository whose folder is missing is
        // removed from both the database and the cache.
        var repositories = _cache.Items.Where(repo => !_fileService.FolderExists(repo.Path)).ToList();
        foreach (var repo in repositories)
        {
            // A failure on one repository is logged, and the loop continues with the rest.
            try
            {
                Remove(repo);
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to refresh repository cache. " + ex.Message);
            }
        }
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
