/*
 * Supplies the polling machinery shared by the stash and tag services: a DynamicData cache, keyed
 * by a selector each subclass provides, that a timer refreshes by calling the subclass's OnUpdate.
 * The constructor builds the cache immediately, so KeySelector runs during base construction,
 * before any derived constructor body. Consumers read the cache through Connect, ListItems,
 * ItemCount and the Lookup overloads. The credential helpers map a remote or branch to stored host
 * credentials through the team service. Dispose cancels the timer and disposes the cache.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public abstract class GitUpdateServiceBase<T> : ReactiveObject, IDisposable
{
    private readonly IObservableCache<T, string> _cache;
    private CancellationTokenSource? _cancellationTokenSource;

    protected GitUpdateServiceBase(TimeSpan interval, ITeamService teamService, IGitClient gitClient)
    {
        TeamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        Client = Ensure.Any.IsNotNull(gitClient, nameof(gitClient));

        // AsObservableCache subscribes to the created change set at once, which starts the timer
        // inside Start, so polling begins as soon as the object is constructed.
        _cache = Start(interval).AsObservableCache(true);
    }

    /// <summary>
    /// The finalizer passes false, which skips all cleanup, so only an explicit Dispose cancels
    /// polling and releases the cache.
    /// </summary>
    ~GitUpdateServiceBase()
    {
        Dispose(false);
    }

    public GitProfile ActiveProfile => TeamService.ActiveProfile;
    public GitRepository? ActiveRepository => TeamService.ActiveRepository;
    public int ItemCount => _cache.Count;

    protected IGitClient Client { get; }
    protected ITeamService TeamService { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IObservable<IChangeSet<T, string>> Connect(Func<T, bool>? predicate = null)
    {
        // A null predicate lets every item through to the subscriber.
        return _cache.Connect(predicate, true);
    }

    public Optional<GitHostProfile> GetCredentials(GitRemote remote)
    {
        Ensure.Any.IsNotNull(remote, nameof(remote));

        // A remote without a URL is rejected here instead of being passed to the team service.
        var remoteUrl = remote.Url ?? throw new VersionControlException("Remote URL is not defined.");

        return TeamService.GetCredentials(remoteUrl);
    }

    public Optional<GitHostProfile> GetCredentials(GitBranch branch)
    {
        Ensure.Any.IsNotNull(branch, nameof(branch));

        var remoteName = branch.RemoteName;

        // The branch's remote name must match a known remote; otherwise the not-found exception
        // from TeamExceptionFactory is thrown.
        var remote = TeamService.Remotes.Lookup(remoteName)
            .ValueOrThrow(() => throw TeamExceptionFactory.RemoteNotFoundException(remoteName));

        return TeamService.GetCredentials(remote.Url);
    }

    public IEnumerable<T> ListItems()
    {
        return _cache.Items;
    }

    public virtual Optional<T> Lookup(string key)
    {
        return _cache.Lookup(key);
    }

    public virtual Optional<T> Lookup(Func<T, bool> predicate)
    {
        // Predicate lookup scans the cached items and returns the first match in enumeration
        // order, or an empty Optional.
        return _cache.Items.FirstOrOptional(predicate);
    }

    protected abstract Func<T, string> KeySelector();

    protected virtual void Dispose(bool isDisposing)
    {
        if (!isDisposing)
        {
            return;
        }

        _cancellationTokenSource?.Cancel();
        _cache.Dispose();
    }

    protected abstract void OnUpdate(ISourceCache<T, string> cache);

    protected void ThrowIfActiveRepositoryIsNull()
    {
        if (ActiveRepository is null)
        {
            throw new VersionControlException("You must select a repository.");
        }
    }

    private IObservable<IChangeSet<T, string>> Start(TimeSpan interval)
    {
        _cancellationTokenSource = new CancellationTokenSource();

        return ObservableChangeSet.Create<T, string>(cache =>
        {
            // Observable.Interval first fires one interval after subscription, so the cache is
            // empty for roughly the first second. Every tick runs OnUpdate against the same source
            // cache on the task pool. The timer subscription is tied to the cancellation token, so
            // cancelling the token in Dispose is what stops polling.
            Observable.Interval(interval, RxSchedulers.TaskpoolScheduler)
                .Do(_ => OnUpdate(cache))
                .Subscribe(_cancellationTokenSource!.Token);

            return Disposable.Empty;
        }, KeySelector());
    }
}
