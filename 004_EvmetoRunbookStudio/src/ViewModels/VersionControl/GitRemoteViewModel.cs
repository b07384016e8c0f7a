/*
 * Shows one Git remote as a tree node, with commands to fetch from it, edit it through a dialog
 * and remove it after a yes/no prompt. It also shows an icon chosen from stored credentials or the
 * URL host. Its children are the remote branches from the team service whose remote name equals
 * this node's name, turned into branch view models, sorted by name and bound on the main thread.
 * The branch pipeline and its published connection are held in one disposable group that is
 * released when the node is disposed.
 */
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using LibGit2Sharp;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using EnsureThat;
using DynamicData.Binding;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;
public sealed class GitRemoteViewModel : TreeNodeViewModel, IDisposable
{
    /// <summary>
    /// Filled only by the branch pipeline in the constructor, and changed only on the main-thread
    /// scheduler, so a bound tree view can read it.
    /// </summary>
    private readonly ReadOnlyObservableCollection<TreeNodeViewModel> _children;
    private readonly GitRemote _remote;
    /// <summary>
    /// Holds both the branch subscription and the published connection, so that disposing the node
    /// stops the whole branch feed.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ITeamService _teamService;

    public GitRemoteViewModel(GitRemote remote, IDialogService dialogService, IMessageService messageService, ITeamService teamService, IViewModelFactory viewModelFactory)
    : base(remote.Name, messageService)
    {
        _remote = Ensure.Any.IsNotNull(remote, nameof(remote));
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

        Fetch = ReactiveCommand.CreateFromTask(OnFetch);
        // A failed fetch goes to ShowError and is not rethrown; the command can then be run again.
        Fetch.ThrownExceptions.Subscribe(ShowError);

        // The command's result is the dialog's nullable bool; no error handler is attached to this
        // command.
        Update = ReactiveCommand.Create(() => dialogService.ShowAddOrUpdateRemoteDialog(_remote));

        Remove = ReactiveCommand.Create(OnRemove);
        Remove.ThrownExceptions.Subscribe(ShowError);
        // Worked out once at construction, so later changes to credentials or the URL do not
        // change the icon.
        HostImage = GetRemoteImage();

        // The match is ordinal and case-sensitive against the node name, which is the remote's
        // name. Publish lets the subscriber below attach before any data flows.
        var branches = _teamService.Branches.Remote
                                            .Connect(branch => branch.RemoteName.Equals(Name, StringComparison.Ordinal), suppressEmptyChangeSets: true)
                                            .Publish();

        // DisposeMany disposes each branch view model when its branch leaves the cache or when the
        // pipeline is torn down. The cast widens the items to the base node type that Children
        // exposes.
        branches.Transform(viewModelFactory.CreateGitBranchViewModel)
                .Sort(SortExpressionComparer<TreeNodeViewModel>.Ascending(x => x.Name))
                .Cast(x => (TreeNodeViewModel) x)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

        // Starts the shared source only after the binding pipeline is subscribed, so the first
        // change set is not missed.
        branches.Connect().DisposeWith(_cleanUp);
    }

    public ReactiveCommand<Unit, Unit> Fetch { get; }
    public Uri FetchUrl => _remote.PushUrl;
    public Uri HostImage { get; }
    public ReactiveCommand<Unit, Unit> Remove { get; }
    public ReactiveCommand<Unit, bool?> Update { get; }
    public Uri Url => _remote.Url;

    public override IEnumerable<TreeNodeViewModel> Children => _children;

    public override string ToString() => Name;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Runs after the base dispose and ends the branch feed together with every branch view
        // model.
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Get the remote image depending on the url.
    /// </summary>
    private Uri GetRemoteImage()
    {
        var imageName = GetRemoteImageName();

        return new Uri(imageName, UriKind.RelativeOrAbsolute);
    }

    /// <summary>
    /// The match ignores case, so "GitHub.com" gets the GitHub icon. Any host ending in
    /// visualstudio.com, such as "team.visualstudio.com", gets the DevOps icon. Any other host gets
    /// the globe icon.
    /// </summary>
    private static string GetRemoteImageFromHostDomain(string hostDomain)
    {
        if (hostDomain.Equals("github.com", StringComparison.OrdinalIgnoreCase))
        {
            return "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Light/Github_Light_32x32.png";
        }

        if (hostDomain.Equals("dev.azure.com", StringComparison.OrdinalIgnoreCase) ||
            hostDomain.EndsWith("visualstudio.com", StringComparison.OrdinalIgnoreCase))
        {
            return "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Light/Devops_Light_32x32.png";
        }

        return "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Global_32x32.png";
    }

    private async Task OnFetch()
    {
        // The using block closes the overlay whether the fetch completes or throws.
        using (ShowBusyOverlay($"Fetching from {Name}"))
        {
            await _teamService.FetchAsync(_remote);
        }
    }

    private void OnRemove()
    {
        var result = ShowYesOrNo("Do yo really want to remove the remote?");

        // Any answer other than Yes leaves the remote in place.
        if (result is MessageBoxResult.Yes)
            _teamService.Remotes.Remove(_remote);
    }

    /// <summary>
    /// The credential profile name is tried first. If there are no credentials, or the profile name
    /// is unknown, the icon comes from the URL host. For example, a "GitLab Self-Managed" profile
    /// on a custom host still gets the GitLab icon.
    /// </summary>
    private string GetRemoteImageName()
    {
        var credentials = _teamService.GetCredentials(Url);

        return credentials.ValueOrDefault()
                          ?.ProfileName switch
                          {
                              "Azure DevOps" => "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Light/Devops_Light_32x32.png",
                              "GitHub" or "GitHub Enterprise" => "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Light/Github_Light_32x32.png",
                              "GitLab" or "GitLab Self-Managed" => "pack://application:,,,/Evmeto.RunbookStudio;component/Images/GitLab_32x32.png",
                              "Bitbucket" => "pack://application:,,,/Evmeto.RunbookStudio;component/Images/Bitbucket_32x32.png",
                              _ => GetRemoteImageFromHostDomain(_remote.Url.Host),
                          };
    }
}
