/*
 * Mirrors the active repository's Git remotes into a cache keyed by remote name and passes edits
 * to the Git client. Rename, Remove and AddOrUpdate act on the repository directly and do not edit
 * the cache. The cache changes only when the base class calls OnUpdate, which lists the remotes
 * from Git again.
 */
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using NLog;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitRemoteService : GitUpdateServiceBase<GitRemote>, IGitRemoteService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public GitRemoteService(ITeamService teamService, IGitClient client) :
        base(TimeSpan.FromSeconds(1), teamService, client)
    {
    }

    public void Rename(GitRemote remote , string newName)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(remote, nameof(remote));
        Client.RenameRemote(ActiveRepository!, remote.Name, newName); 
    }

    public void Remove(GitRemote remote)
    {
        ThrowIfActiveRepositoryIsNull();
        Client.RemoveRemote(ActiveRepository!, remote);
    }

    public void AddOrUpdate(GitRemote remote)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(remote, nameof(remote));

        // A lookup by name chooses between updating an existing remote and creating a new one.
        if (Lookup(remote.Name).HasValue)
        {
            Client.UpdateRemote(ActiveRepository!, remote, remote.Url);
        }
        else
        {
            Client.CreateRemote(ActiveRepository!, remote.Name, remote.Url);
        }
    }

    protected override Func<GitRemote, string> KeySelector()
    {
        return remote => remote.Name;
    }

    protected override void OnUpdate(ISourceCache<GitRemote, string> cache)
    {
        try
        {
            if (ActiveRepository == null)
            {
                cache.Clear();
                return;
            }

            var remotes = Client.ListRemotes(ActiveRepository);

            // Removals and additions here are separate cache edits, not one Edit batch.
            var toRemove = cache.Items.Except(remotes, GitRemote.Comparer).ToList();
            cache.Remove(toRemove);

            foreach (var remote in remotes)
            {
                var existing = cache.Lookup(remote.Name);
                // Only new or changed remotes are written, so an unchanged remote raises no
                // change. For example, say origin and upstream are cached and Git now lists only
                // origin, with a new URL. Upstream is removed and origin is updated.
                if (!existing.HasValue || !remote.IsEquivalentTo(existing.Value))
                {
                    cache.AddOrUpdate(remote);
                }
            }
        }
        catch (VersionControlException ex)
        {
            Logger.Warn("Failed to retrieve remotes from Git repository. " + ex.Message);
        }
    }
}
