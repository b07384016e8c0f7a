/*
 * Builds the 'Local' node of the branch tree, which lists the repository's non-detached local
 * branches as child view models sorted by name and exposes how many there are. One published
 * change-set stream feeds both the count and the children. Every subscription is released through
 * _cleanUp on disposal.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitBranchesViewModel : TreeNodeViewModel, IDisposable
{
    private readonly ReadOnlyObservableCollection<TreeNodeViewModel> _children;
    private readonly IDialogService _dialogService;
    private readonly ITeamService _teamService;
    private readonly ObservableAsPropertyHelper<int> _count;

    private readonly CompositeDisposable _cleanUp = new();

    public GitBranchesViewModel(
        IDialogService dialogService,
        IMessageService messageService,
        ITeamService teamService,
        IViewModelFactory viewModelFactory)
        : base("Local", messageService)
    {
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        IConnectableObservable<IChangeSet<GitBranch, string>> local =
            teamService.Branches.Local.Connect(branch => !branch.IsDetached).Publish();

        _count = local.ForAggregation().Count().ToProperty(this, x => x.ChildCount, scheduler: RxSchedulers.MainThreadScheduler);

        // Each branch becomes a view model that DisposeMany disposes when the branch leaves the
        // set. Binding happens on the main thread because the bound collection feeds the UI.
        _ = local.Transform(viewModelFactory.CreateGitBranchViewModel)
            .Sort(SortExpressionComparer<TreeNodeViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _children)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Connecting only after both subscribers are attached ensures neither misses the initial
        // set of branches.
        local.Connect().DisposeWith(_cleanUp);
    }

    public int ChildCount => _count.Value;

    public override IEnumerable<TreeNodeViewModel> Children => _children;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _cleanUp.Dispose();
    }
}
