/*
 * Tree node labelled "REMOTES" whose children are view models for the team service's remotes,
 * sorted by name. `ChildCount` tracks how many remotes there are. A single published connection
 * feeds both the count and the child pipelines. `AddRemote` opens the remote dialog with no
 * existing remote to edit.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;

using EnsureThat;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitRemotesViewModel : TreeNodeViewModel, IDisposable
{
    private readonly ReadOnlyObservableCollection<TreeNodeViewModel> _children;
    private readonly ObservableAsPropertyHelper<int> _count;
    private readonly CompositeDisposable _cleanUp = new();

    public GitRemotesViewModel(IDialogService dialogService,
                               IMessageService messageService,
                               ITeamService teamService,
                               IViewModelFactory viewModelFactory)
        : base("REMOTES", messageService)
    {
        Ensure.Any.IsNotNull(teamService);
        Ensure.Any.IsNotNull(viewModelFactory);

        AddRemote = ReactiveCommand.Create(() => dialogService.ShowAddOrUpdateRemoteDialog(null));

        // `Publish` shares one upstream subscription between the count and children pipelines. It
        // emits nothing until the `Connect` at the end of the constructor, so both subscribers see
        // the initial remotes.
        IConnectableObservable<IChangeSet<GitRemote, string>> remotes = teamService.Remotes.Connect().Publish();

        remotes
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.ChildCount, out _count, false, RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        IDisposable remoteSubscription = remotes
            .Transform(viewModelFactory.GitRemoteViewModel)
            .Cast(x => (TreeNodeViewModel)x)
            .Sort(SortExpressionComparer<TreeNodeViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _children)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        // This must come after both pipelines subscribe; connecting earlier would let the first
        // items pass before a subscriber attached.
        remotes.Connect().DisposeWith(_cleanUp);
    }

    public ReactiveCommand<Unit, bool?> AddRemote { get; }

    public int ChildCount => _count.Value;

    public override IEnumerable<TreeNodeViewModel> Children => _children;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        _cleanUp.Dispose();
    }
}
