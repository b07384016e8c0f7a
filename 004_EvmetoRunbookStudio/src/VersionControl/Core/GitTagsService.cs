/*
 * Keeps a polled cache of the active repository's Git tags, keyed by canonical name, and offers
 * creating, deleting, pushing and looking up tags. Refresh runs on the base class's one-second
 * timer: OnUpdate lists tags through the Git client, drops those that disappeared, and adds or
 * replaces those that are new or changed. Local operations require a selected repository and call
 * the client directly. Remote operations run through Task.Run and resolve credentials for each
 * remote from the team service before calling the client.
 */
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Extensions;
using NLog;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitTagsService : GitUpdateServiceBase<GitTag>, IGitTagsService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public GitTagsService(ITeamService teamService, IGitClient client) : base(TimeSpan.FromSeconds(1), teamService, client)
    {
    }

    public override Optional<GitTag> Lookup(string tagName)
    {
        // The keyed lookup on the canonical name is tried first. On a miss, a linear scan compares
        // friendly names ignoring case, so a tag named v1.0 is still found when asked for as V1.0.
        var lookup = base.Lookup(tagName);

        // tag names are case insensitive
        if (!lookup.HasValue)
        {
            return Lookup(x => x.FriendlyName.EqualsIgnoreCase(tagName));
        }

        return lookup;
    }

    public GitTag CreateTag(string tagName, string objectish)
    {
        ThrowIfActiveRepositoryIsNull();

        // The client takes objectish before tagName, the reverse of this method's parameter order.
        return Client.CreateTag(ActiveRepository, objectish, tagName);
    }

    public GitTag CreateAnnotatedTag(string tagName, string message)
    {
        ThrowIfActiveRepositoryIsNull();

        return Client.CreateAnnotatedTag(ActiveRepository, ActiveProfile, tagName, message);
    }

    /// <summary>
    /// Both annotated overloads pass ActiveProfile to the client, and this one also forwards an
    /// explicit objectish ahead of the name.
    /// </summary>
    public GitTag CreateAnnotatedTag(string objectish, string tagName, string message)
    {
        ThrowIfActiveRepositoryIsNull();

        return Client.CreateAnnotatedTag(ActiveRepository, ActiveProfile, objectish, tagName, message);
    }

    public void Delete(GitTag tag)
    {
        ThrowIfActiveRepositoryIsNull();

        // Removes the tag only from the local repository; the async methods below handle remotes.
        Client.RemoveTag(ActiveRepository, tag);
    }

    // Runbook Studio tracks one remote per branch and/or tag, so cannot push to origin only
    // to delete tags, we must try to delete the tag from all possible remotes.
    public async Task DeleteFromAllRemotesAsync(GitTag tag)
    {
        ThrowIfActiveRepositoryIsNull();

        // If the client throws for one remote, the loop stops there, later remotes are not tried,
        // and the returned task faults.
        await Task.Run(() =>
        {
            foreach (var remote in TeamService.Remotes.ListItems())
            {
                // GetCredentials throws VersionControlException for a remote without a URL. A
                // remote with no stored credentials yields the default value, and the removal is
                // still attempted.
                var credentials = GetCredentials(remote).ValueOrDefault();

                Client.RemoveTag(ActiveRepository, remote, tag, credentials);
            }
        });
    }

    public async Task DeleteFromRemoteAsync(GitRemote remote, GitTag tag)
    {
        ThrowIfActiveRepositoryIsNull();

        await Task.Run(() =>
        {
            var credentials = GetCredentials(remote).ValueOrDefault();

            Client.RemoveTag(ActiveRepository, remote, tag, credentials);
        });
    }

    public async Task PushToRemoteAsync(GitRemote remote, GitTag tag)
    {
        ThrowIfActiveRepositoryIsNull();

        await Task.Run(() =>
        {
            // Credentials are resolved inside the background work on every push, with the same URL
            // rule and default fallback as the deletion methods.
            var credentials = GetCredentials(remote).ValueOrDefault();

            Client.Push(ActiveRepository, remote, tag, credentials);
        });
    }

    protected override Func<GitTag, string> KeySelector()
    {
        return tag => tag.CanonicalName;
    }

    protected override void OnUpdate(ISourceCache<GitTag, string> cache)
    {
        try
        {
            if (ActiveRepository is null)
            {
                cache.Clear();
                return;
            }

            var tags = Client.ListTags(ActiveRepository);
            // Stale tags are those whose canonical name is missing from the fresh listing, and
            // they are materialised before the cache is modified.
            var removed = cache.Items.Except(tags, GitTag.CanonicalNameComparer).ToList();

            cache.Remove(removed);

            foreach (var tag in tags)
            {
                var existing = cache.Lookup(tag.CanonicalName);

                if (!existing.HasValue)
                {
                    cache.AddOrUpdate(tag);
                    continue;
                }

                // Only tags that differ from their cached copy are written back, so unchanged tags
                // produce no change notifications.
                if (!tag.IsEquivalentTo(existing.Value))
                {
                    cache.AddOrUpdate(tag);
                }
            }
        }
        catch (VersionControlException ex)
        {
            // Client errors are logged as warnings and swallowed, so one failed refresh does not
            // end the polling sequence.
            Logger.Warn("Failed to refresh Git tags. " + ex.Message);
        }
    }
}
