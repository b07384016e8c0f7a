/*
 * Keeps a live, keyed cache of the active repository's branches and exposes it as separate local
 * and remote views plus the current head. OnUpdate reconciles the cache against the client's
 * branch list, and the shared pipeline built in the constructor passes those changes on to Local,
 * Remote and Head. The command methods check that a repository is open and that their arguments
 * are valid, then hand off to the Git client. They change the repository, not the cache.
 */
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using NLog;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitBranchService : GitUpdateServiceBase<GitBranch>, IGitBranchService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly CompositeDisposable _cleanUp;
    private GitBranch? _head;

    public GitBranchService(ITeamService teamService, IGitClient client)
        : base(TimeSpan.FromSeconds(1), teamService, client)
    {
        // Publish shares one upstream subscription among Local, Remote and the head binding;
        // nothing flows until publisher.Connect() in the cleanup list runs after all three are
        // attached, so none of them misses the first change set.
        IConnectableObservable<IChangeSet<GitBranch, string>> publisher = Connect().Publish();
        Local = publisher.Filter(branch => branch.IsRemote == false).AsObservableCache();
        Remote = publisher.Filter(branch => branch.IsRemote).AsObservableCache();

        // Head becomes the first branch flagged IsHead, or null when none is, and is assigned on
        // the main-thread scheduler so its change notification reaches UI bindings there.
        var headSubscription = publisher.ToCollection()
            .Select(branches => branches.FirstOrDefault(branch => branch.IsHead))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .BindTo(this, x => x.Head);

        _cleanUp = new CompositeDisposable(Local, Remote, headSubscription, publisher.Connect());
    }

    public GitBranch this[string name]
    {
        get
        {
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            // Matches the friendly name ignoring case and returns null when nothing matches,
            // unlike Lookup(string), which is case-sensitive and also accepts canonical names.
            return Lookup(x => x.FriendlyName.Equals(name, StringComparison.OrdinalIgnoreCase)).ValueOrDefault();
        }
    }

    public IObservableCache<GitBranch, string> Remote { get; }
    public IObservableCache<GitBranch, string> Local { get; }

    public override Optional<GitBranch> Lookup(string name)
    {
        return Lookup(branch => branch.CanonicalName.Equals(name, StringComparison.Ordinal) || branch.FriendlyName.Equals(name, StringComparison.Ordinal));
    }

    public GitBranch? Head
    {
        get => _head;
        private set => this.RaiseAndSetIfChanged(ref _head, value);
    }

    public GitHistoryDivergence CalculateDivergence(GitBranch first, GitBranch second)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(first, nameof(first));
        Ensure.Any.IsNotNull(second, nameof(second));
        return Client.CalculateDivergence(ActiveRepository, first, second);
    }

    public GitBranch Checkout(GitBranch branch)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(branch, nameof(branch));
        // A branch that is already head is returned as is without touching the repository; a null
        // result from the client becomes a VersionControlException.
        return branch.IsHead
            ? branch : Client.Checkout(ActiveRepository, branch) ?? throw new VersionControlException("Failed to checkout branch " + branch.FriendlyName);
    }

    public GitBranch CreateBranch(string branchName)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));
        return Client.CreateBranch(ActiveRepository, branchName);
    }

    public GitBranch CreateBranch(string branchName, string commitId)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));
        // Only null is rejected here, so an empty commit id is passed on to the client.
        Ensure.Any.IsNotNull(commitId, nameof(commitId));
        return Client.CreateBranch(ActiveRepository, branchName, commitId);
    }

    public void Delete(GitBranch branch)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(branch, nameof(branch));

        if (branch.IsRemote)
        {
            // Deleting a remote branch needs host credentials; when no matching profile is found,
            // null is passed to the client.
            GitHostProfile? credentials = GetCredentials(branch).ValueOrDefault();
            Client.RemoveRemoteBranch(ActiveRepository, branch, credentials);
        }
        else
        {
            Client.RemoveBranch(ActiveRepository, branch);
        }
    }

    public GitBranch Rename(GitBranch branch, string newName)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(branch, nameof(branch));
        Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));
        return Client.RenameBranch(ActiveRepository, branch, newName);
    }

    public GitBranch SetUpstreamBranch(GitRemote remote, GitBranch branch, string remoteBranchName)
    {
        ThrowIfActiveRepositoryIsNull();
        Ensure.Any.IsNotNull(branch, nameof(branch));
        Ensure.Any.IsNotNull(remote, nameof(remote));
        Ensure.String.IsNotNullOrEmpty(remoteBranchName, nameof(remoteBranchName));
        return Client.SetUpstreamBranch(ActiveRepository, remote, branch, remoteBranchName);
    }

    protected override void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _cleanUp?.Dispose();
        }

        base.Dispose(isDisposing);
    }

    protected override Func<GitBranch, string> KeySelector()
    {
        // Keying by canonical name keeps a local branch and a remote branch with the same friendly
        // name as separate cache entries.
        return branch => branch.CanonicalName;
    }

    protected override void OnUpdate(ISourceCache<GitBranch, string> cache)
    {
        try
        {
            if (ActiveRepository is null)
            {
                // With no open repository the cache is emptied, so Local and Remote become empty
                // and Head becomes null.
                cache.Clear();
                return;
            }

            // If listing throws a VersionControlException, the cache stays exactly as it was,
            // since nothing has been removed yet.
            var branches = Client.ListBranches(ActiveRepository);

            // Remove any branches discovered that no longer exists
            var toRemove = cache.Items.Except(branches, GitBranch.Comparer).ToList();
            cache.Remove(toRemove);

            // Add or update branches that do exist. Don't re-add or update if the branch has not changed
            foreach (GitBranch branch in branches)
            {
                // Skips the symbolic remote head, e.g. with RemoteName 'origin' the entry
                // 'origin/HEAD' is never added.
                if (branch.FriendlyName.Equals(branch.RemoteName + "/HEAD", StringComparison.Ordinal))
                {
                    continue;
                }

                Optional<GitBranch> cached = cache.Lookup(branch.CanonicalName);
                // Unchanged branches are not re-added, so subscribers only get change sets for
                // real differences.
                if (cached.HasValue && cached.Value.IsEquivalentTo(branch))
                {
                    continue;
                }

                cache.AddOrUpdate(branch);
            }
        }
        catch (VersionControlException ex)
        {
            // Only VersionControlException is caught and logged as a warning; any other exception
            // leaves OnUpdate.
            Logger.Warn("Failed to refresh Git stashes. " + ex.Message);
        }
    }
}
