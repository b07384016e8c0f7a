/*
 * Exposes the team service's active repository as a tree-group node whose display name, visibility
 * and children follow that repository and the app license. The constructor takes a
 * working-directory view model and four child nodes (branches, remotes, tags, stashes) from the
 * factory. It then wires reactive pipelines: the repository and license status become main-thread
 * properties, and those properties drive DisplayName and IsVisible. The child nodes and property
 * helpers are collected in one CompositeDisposable that is released on Dispose.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class ActiveRepositoryViewModel : GroupViewModel
{
    private readonly List<TreeNodeViewModel> _children;
    private readonly ILicenseService _licenseService;
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ObservableAsPropertyHelper<GitRepository?> _activeRepository;
    private readonly ITeamService _teamService;
    private readonly ObservableAsPropertyHelper<bool> _isVersionControlSupported;
    private object? _activeItem;   

    public ActiveRepositoryViewModel(
        ILicenseService licenseService,
        IMessageService messageService, 
        ITeamService teamService,
        IViewModelFactory viewModelFactory)
        : base(
            messageService, 
            "Repository")
    {
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        
        WorkingDirectory = viewModelFactory.WorkingDirectoryViewModel();

        // The capacity of 4 fits the four child nodes. Each node is registered with _cleanUp, so
        // disposing this group also disposes them.
        _children = new List<TreeNodeViewModel>(4)
        {
            viewModelFactory.GitBranchesViewModel()
                .DisposeWith(_cleanUp),

            viewModelFactory.GitRemotesViewModel()
                .DisposeWith(_cleanUp),

            viewModelFactory.GitTagsViewModel()
                .DisposeWith(_cleanUp),

            viewModelFactory.GitStashesViewModel()
                .DisposeWith(_cleanUp),
        };

        Icon = Glyphs.TeamLarge;

        var activeRepository = this
            .WhenAnyValue(x => x._teamService.ActiveRepository);

        // Repository changes are marshalled onto the main thread scheduler, so UI bindings to
        // ActiveRepository are updated there.
        _activeRepository = this
            .WhenAnyValue(x => x._teamService.ActiveRepository)
            .ToProperty(this, nameof(ActiveRepository), scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        // Only a known, non-starter license counts as supported. A null status gives null ==
        // false, which is false, so the node stays hidden until a license status arrives.
        _isVersionControlSupported = this
            .WhenAnyValue(x => x._licenseService.AppLicenseStatus)
            .Select(license => license?.IsStarterVersion == false)
            .ToProperty(this, nameof(IsVersionControlSupported), scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        this
            .WhenAnyValue(x => x.ActiveRepository)
            .WhereNotNull()
            .Select(repository => $"Repository ({repository.Name})")
            .BindTo(this, x => x.DisplayName);

        // The node is visible only when both conditions hold. For example, an open repository with
        // a starter license yields false.
        this
            .WhenAnyValue(x => x.ActiveRepository, x => x.IsVersionControlSupported, 
                (repository, isSupported) => repository != null
                                             && isSupported)
            .BindTo(this, x => x.IsVisible);

        // Unlike the binding above, this one also handles a null repository by resetting the name
        // to plain "Repository". A repository named docs gives "Repository (docs)".
        activeRepository
            .Select(x => x == null ? "Repository" : $"Repository ({x.Name})")
            .BindTo(this, x => x.DisplayName)
            .DisposeWith(_cleanUp);
    }

    public object? ActiveItem
    {
        get => _activeItem;
        set => this.RaiseAndSetIfChanged(ref _activeItem, value);
    }

    public GitRepository? ActiveRepository => _activeRepository.Value;

    public IEnumerable<TreeNodeViewModel> Children => _children;

    public bool IsVersionControlSupported => _isVersionControlSupported.Value;

    public IWorkingDirectoryViewModel WorkingDirectory {get;  }

    /// <summary>
    /// Base disposal runs first, and then the subscriptions and child nodes held in _cleanUp are
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _cleanUp.Dispose();
    }
}
