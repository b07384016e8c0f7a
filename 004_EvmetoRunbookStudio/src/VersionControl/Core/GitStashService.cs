/*
 * Keeps a polled cache of the active repository's Git stashes and offers apply, pop, drop, create
 * and lookup operations on them. The base class calls OnUpdate once a second on the task pool.
 * OnUpdate lists the stashes through the Git client and reconciles them into a cache keyed by
 * canonical name. Overloads that take a GitStash recover its numeric index from a canonical name
 * of the form stash@{n} and hand it to the index overloads. Apply and pop results for the
 * conflict, uncommitted-changes and not-found statuses become ApplyStashException.
 */
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Extensions;
using NLog;

namespace Evmeto.RunbookStudio.VersionControl.Core;

[SuppressMessage(
    category: "CodeQuality",
    checkId: "S101:Types should be named in PascalCase",
    Justification = "LibGit2Sharp package doesn't follow C# Code Style")]
public sealed class GitStashService : GitUpdateServiceBase<GitStash>, IGitStashService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The one-second interval passed to the base sets how often OnUpdate refreshes the stash
    /// cache.
    /// </summary>
    public GitStashService(ITeamService teamService, IGitClient gitClient) : base(TimeSpan.FromSeconds(1), teamService, gitClient)
    {
    }

    public void Apply(int index)
    {
        // Unlike Drop, Pop and Create, applying with no repository selected returns quietly
        // instead of throwing.
        if (ActiveRepository is null)
        {
            return;
        }

        HandleApplyStashResult(Client.ApplyStash(TeamService.ActiveRepository!, index));
    }

    public void Apply(GitStash stash)
    {
        Ensure.Any.IsNotNull(stash, nameof(stash));

        // ParseIndex turns a canonical name such as stash@{2} into 2, and any other shape gives
        // -1.
        var index = ParseIndex(stash);

        Apply(index);
    }

    public GitStash Create(string? message = null)
    {
        ThrowIfActiveRepositoryIsNull();

        return Client.AddStash(ActiveRepository, ActiveProfile, message);
    }

    public void Drop(int index)
    {
        ThrowIfActiveRepositoryIsNull();

        Client.DropStash(ActiveRepository, index);
    }

    public void Drop(GitStash stash)
    {
        Ensure.Any.IsNotNull(stash, nameof(stash));

        var index = ParseIndex(stash);

        Drop(index);
    }

    public Optional<GitStash> Lookup(int index)
    {
        // The doubled braces produce literal braces, so index 3 becomes the key stash@{3},
        // matching the canonical names the cache is keyed by.
        var stashName = $"stash@{{{index}}}";

        return Lookup(stashName);
    }

    public void Pop(int index)
    {
        ThrowIfActiveRepositoryIsNull();

        // Pop goes through the same status handling as apply, so a conflict or a missing stash
        // surfaces as an ApplyStashException.
        HandleApplyStashResult(Client.PopStash(ActiveRepository, index));
    }

    public void Pop(GitStash stash)
    {
        Ensure.Any.IsNotNull(stash, nameof(stash));

        var index = ParseIndex(stash);

        Pop(index);
    }

    protected override Func<GitStash, string> KeySelector()
    {
        return stash => stash.CanonicalName;
    }

    protected override void OnUpdate(ISourceCache<GitStash, string> cache)
    {
        try
        {
            if (ActiveRepository is null)
            {
                cache.Clear();
                return;
            }

            var stashes = Client.ListStashes(ActiveRepository);
            // Cached stashes whose canonical name is absent from the fresh listing are stale, and
            // ToList snapshots them before Remove mutates the cache.
            var removed = cache.Items.Except(stashes, GitStash.CanonicalNameComparer).ToList();

            cache.Remove(removed);

            foreach (var stash in stashes)
            {
                var existing = cache.Lookup(stash.CanonicalName);

                if (!existing.HasValue)
                {
                    cache.AddOrUpdate(stash);
                    continue;
                }

                // An entry that is already cached is replaced only when IsEquivalentTo reports a
                // difference, so subscribers get no update for unchanged stashes.
                if (!stash.IsEquivalentTo(existing.Value))
                {
                    cache.AddOrUpdate(stash);
                }
            }
        }
        catch (VersionControlException ex)
        {
            // When listing fails, the warning is logged, the cache keeps its previous contents
            // until the next tick, and the timer keeps running.
            Logger.Warn("Failed to refresh Git stashes. " + ex.Message);
        }
    }

    private static void HandleApplyStashResult(GitApplyStashStatus status)
    {
        // Applied returns normally, and a status not listed here also returns without an
        // exception.
        switch (status)
        {
            case GitApplyStashStatus.Applied:
                break;
            case GitApplyStashStatus.Conflicts:
                throw new ApplyStashException("Conflicts prevent the stash from being applied.");
            case GitApplyStashStatus.UncommittedChanges:
                throw new ApplyStashException("Cannot apply stash when anything is staged. Stash, commit or unstage your chantes first.");
            case GitApplyStashStatus.NotFound:
                throw new ApplyStashException("The stash was not found.");
        }
    }

    private static int ParseIndex(GitStash stash)
    {
        // The pattern is anchored and captures only the digits, so stash@{12} yields one match
        // with two groups (the whole match and the number) and parses to 12.
        var matches = stash.CanonicalName.Matches(@"^stash@\{(\d+)\}$");

        if (matches.Count == 1 && matches[0].Groups.Count == 2)
        {
            if (!int.TryParse(matches[0].Groups[1].Value, out var index))
            {
                // A digit run too large for an int fails TryParse and also gives -1.
                return -1;
            }

            return index;
        }

        return -1;
    }
}
