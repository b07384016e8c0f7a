/*
 * Builds the Tags tree node from a published feed of the repository's tags. One pipeline turns
 * each tag into a GitTagViewModel through the factory, sorts the children by Name and binds them
 * on the main thread, disposing each one when its tag leaves the feed. Another pipeline keeps
 * ChildCount.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;

using EnsureThat;

using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitTagsViewModel : TreeNodeViewModel, IDisposable
{
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ReadOnlyObservableCollection<GitTagViewModel> _children;
    private readonly ObservableAsPropertyHelper<int> _count;

    public GitTagsViewModel(
          IMessageService messageService
        , ITeamService teamService
        , IViewModelFactory viewModelFactory)
    : base("Tags", messageService)
    {
        Ensure.Any.IsNotNull(teamService, nameof(teamService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // Publish shares one upstream subscription. The Connect at the end of the constructor
        // starts it only after both pipelines are attached.
        var sharedSource = teamService.Tags
            .Connect()
            .Publish();

        // GitTagViewModel stream
        sharedSource
            .Transform(viewModelFactory.GitTagViewModel)
            .Sort(SortExpressionComparer<GitTagViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _children)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        sharedSource
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.ChildCount, out _count)
            .DisposeWith(_cleanUp);

        // The connection is added to _cleanUp, so disposing the node ends the shared feed.
        sharedSource.Connect().DisposeWith(_cleanUp);
    }

    public int ChildCount => _count.Value;
    public override IEnumerable<GitTagViewModel> Children => _children;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _cleanUp.Dispose();
    }
}
