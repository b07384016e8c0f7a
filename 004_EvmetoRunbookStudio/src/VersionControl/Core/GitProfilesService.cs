/*
 * Holds Git profiles in an in-memory cache keyed by profile name and seeds it once from the
 * database in the constructor. AddOrUpdate and Remove keep it in step: each writes through a
 * short-lived DbContext before touching the cache. Lookup, DefaultProfile, Current and Count only
 * read the cache and never query the database again.
 */
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Team;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitProfilesService : ReactiveObject, IGitProfileService
{
    private readonly IDbContextFactory<MainDbContext> _dbContextFactory;
    private readonly SourceCache<GitProfile, string> _cache;
    private readonly CompositeDisposable _cleanUp;

    public GitProfilesService(IDbContextFactory<MainDbContext> dbContextFactory)
    {
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);

        // Cache keys use default string equality, which is case-sensitive, while the first Lookup
        // below ignores case.
        _cache = new SourceCache<GitProfile, string>(x => x.ProfileName);
        using var dbContext = _dbContextFactory.CreateDbContext();
        var profiles = dbContext.GitProfile.ToList();
        _cache.AddOrUpdate(profiles);
        _cleanUp = new CompositeDisposable(_cache);
    }

    public int Count => _cache.Count;

    /// <summary>
    /// Returns the first profile flagged IsDefault, or null when none is.
    /// </summary>
    public GitProfile DefaultProfile => _cache.Items.FirstOrDefault(x => x.IsDefault);

    public IObservable<Change<GitProfile, string>> Watch(string profileName)
    {
        Ensure.String.IsNotNullOrEmpty(profileName, nameof(profileName));
        // The cache is keyed by the exact profile name.
        return _cache.Watch(profileName);
    }

    public IObservable<IChangeSet<GitProfile, string>> Connect(Func<GitProfile, bool>? predicate = null)
    {
        return _cache.Connect(predicate);
    }

    /// <summary>
    /// Copies the items to an array, so callers get a snapshot that later cache edits do not
    /// change.
    /// </summary>
    public IReadOnlyList<GitProfile> Current => _cache.Items.ToArray();

    public void AddOrUpdate(GitProfile profile)
    {
        EnsureArg.IsNotNull(profile, nameof(profile));

        using var dbContext = _dbContextFactory.CreateDbContext();
        dbContext.GitProfile.Update(profile);
        // Saving before the cache update means a failed SaveChanges leaves the cache untouched.
        dbContext.SaveChanges();
        _cache.AddOrUpdate(profile);
    }

    public Optional<GitProfile> Lookup(string profileName)
    {
        EnsureArg.IsNotNullOrEmpty(profileName, nameof(profileName));

        // Scans all items while ignoring case. If two keys differ only in case, such as "Work" and
        // "work", whichever the cache yields first is returned.
        return _cache.Items.FirstOrDefault(x => x.ProfileName.Equals(profileName, StringComparison.OrdinalIgnoreCase));
    }

    public Optional<GitProfile> Lookup(string userName, string email)
    {
        Ensure.String.IsNotNullOrEmpty(userName, nameof(userName));
        Ensure.String.IsNotNullOrEmpty(email, nameof(email));

        // Both values must match, ignoring case. The name is compared with invariant-culture rules
        // and the email with ordinal rules.
        var profile = _cache.Items.FirstOrDefault(p =>
            p.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase)
            && p.Email.Equals(email, StringComparison.OrdinalIgnoreCase));

        return Optional<GitProfile>.Create(profile);
    }

    public void Remove(GitProfile profile)
    {
        EnsureArg.IsNotNull(profile, nameof(profile));

        using var dbContext = _dbContextFactory.CreateDbContext();
        dbContext.GitProfile.Remove(profile);
        dbContext.SaveChanges();
        _cache.Remove(profile);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
