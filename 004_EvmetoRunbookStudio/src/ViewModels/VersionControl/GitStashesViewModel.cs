/*
 * Builds the Stashes tree node. One shared, published feed of the repository's stashes drives both
 * a count and a sorted, main-thread-bound list of child GitStashViewModel instances. Each child is
 * created by the view model factory and disposed when its stash leaves the feed. A separate feed
 * of changed files sets HasChanges and the enabled state of AddStash. All subscriptions are
 * collected in _cleanUp and released together on disposal.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using EnsureThat;

using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

using ReactiveUI;

using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitStashesViewModel : TreeNodeViewModel, IDisposable
{
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ReadOnlyObservableCollection<GitStashViewModel> _children;
    private readonly ITeamService _teamService;
    private readonly IDocumentManager _documentManager;
    private readonly IDialogService _dialogService;

    private readonly ObservableAsPropertyHelper<int> _count;
    private readonly ObservableAsPropertyHelper<bool> _hasChanges;

    public GitStashesViewModel(
          IDialogService dialogService
        , IDocumentManager documentManager
        , IMessageService messageService
        , ITeamService teamService
        , IViewModelFactory viewModelFactory)
    : base("Stashes", messageService)
    {
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // Publish makes one upstream connection that the count and child pipelines share. Nothing
        // flows until Connect is called at the end of the constructor, after both pipelines are
        // attached, so neither misses the initial stashes.
        var sharedSource = teamService.Stashes
            .Connect()
            .Publish();

        sharedSource
         .ForAggregation()
         .Count()
         .ToProperty(this, x => x.ChildCount, out _count)
         .DisposeWith(_cleanUp);

        // GitStashViewModel stream
        // Cache, Sort, Bind to changes
        sharedSource
            .Transform(viewModelFactory.GitStashViewModel)
            .Sort(SortExpressionComparer<GitStashViewModel>.Ascending(x => x.CanonicalName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _children)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Counts files whose status is anything but Unaltered. For example, 3 modified files give
        // 3, which maps to true; none gives false.
        _hasChanges = teamService.Changes
            .Connect(x => x.Status != GitFileStatus.Unaltered)
            .ForAggregation()
            .Count()
            .Select(x => x != 0)
            .ToProperty(this, x => x.HasChanges)
            .DisposeWith(_cleanUp);

        // The command's enabled state depends on the same altered-file count as HasChanges.
        AddStash = CreateStashCommand();

        // Make sure sharedSource is piped to the disposable collection
        sharedSource.Connect().DisposeWith(_cleanUp);
    }

    public ReactiveCommand<Unit, Unit> AddStash { get; }

    public int ChildCount => _count.Value;

    public override IEnumerable<TreeNodeViewModel> Children => _children;

    public bool HasChanges => _hasChanges.Value;

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private ReactiveCommand<Unit, Unit> CreateStashCommand()
    {
        // Uses the same filter as HasChanges, delivered on the main thread so the command's
        // enabled state changes there. With no altered files the command cannot run.
        var canExecuteObservable = _teamService.Changes
            .Connect(x => x.Status != GitFileStatus.Unaltered)
            .ForAggregation()
            .Count()
            .Select(x => x != 0)
            .ObserveOn(RxSchedulers.MainThreadScheduler);

        // The command itself is added to _cleanUp, so it is disposed with this node.
        return ReactiveCommand
            .Create(() =>
            {
                // A single unsaved open document blocks the stash: the user gets an info message
                // and no dialog opens.
                if (_documentManager.Documents.Items.Any(x => x.IsChanged))
                {
                    ShowInfo("You must save your runbooks before creating a stash.");
                    return;
                }

                var newStash = _dialogService.ShowAddStashDialog();
                // An empty dialog result produces no status message.
                if (newStash.HasValue)
                {
                    ShowStatusMessage($"Created stash {newStash.Value.CanonicalName}");
                }
            }, canExecuteObservable)
            .DisposeWith(_cleanUp);
    }
}
