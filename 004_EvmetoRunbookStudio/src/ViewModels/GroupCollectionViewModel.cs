/*
 * Holds a set of groups for one screen and shows the visible ones through Groups. Add puts each
 * group into a keyed cache with a rising key. A pipeline sorts the groups by that key, disposes
 * any group that leaves the cache, filters on IsVisible and binds the result on the main thread.
 * SelectedGroupIndex is pushed one way into the parent. Whenever the visible list changes, a
 * selection of -1 is reset to the first group.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public sealed class GroupCollectionViewModel : RunbookStudioScreen
{
    private readonly SourceCache<KeyValuePair<int, GroupViewModel>, int> _cache;
    private readonly ReadOnlyObservableCollection<GroupViewModel> _visibleGroups;
    private readonly CompositeDisposable _cleanUp;
    private int _selectedGroupIndex;

    public GroupCollectionViewModel(string displayName,
                                    IHasTaskScreen parent,
                                    IMessageService messageService)
    : base(messageService, displayName)
    {
        Parent = Ensure.Any.IsNotNull(parent);

        // One-way binding: every change to SelectedGroupIndex is written to the parent's
        // SelectedGroupIndex on the main thread scheduler.
        this.WhenAnyValue(x => x.SelectedGroupIndex)
             .ObserveOn(RxSchedulers.MainThreadScheduler)
             .BindTo(parent, p => p.SelectedGroupIndex);

        // Entries are keyed by the pair's Key, which is the insertion sequence number chosen in
        // Add.
        _cache = new SourceCache<KeyValuePair<int, GroupViewModel>, int>(x => x.Key);

        // Sorting ascending by key keeps groups in the order they were added. DisposeMany disposes
        // each group when it is removed from the cache or when this pipeline is torn down.
        var shared = _cache.Connect()
                           .Sort(DynamicData.Binding.SortExpressionComparer<KeyValuePair<int, GroupViewModel>>.Ascending(x => x.Key))
                           .Transform(x => x.Value)
                           .DisposeMany()
                           .AsObservableCache();

        // AutoRefresh re-runs the filter when a group's IsVisible changes. A hidden group drops
        // out of Groups, and it comes back at its sorted position when it is shown again.
        var visibleGroupChanges = shared.Connect()
                                        .AutoRefresh(x => x.IsVisible)
                                        .Filter(x => x.IsVisible)
                                        .ObserveOnMainThread()
                                        .Bind(out _visibleGroups)
                                        .Subscribe();

        // Each change to the visible list hands the whole current list to
        // SelectDefaultIfNecessary.
        var defaultHandler = _visibleGroups.ToObservableChangeSet()
                                           .ObserveOnMainThread()
                                           .ToCollection()
                                           .Do(SelectDefaultIfNecessary)
                                           .Subscribe();

        // Dispose(true) releases the cache and all three subscriptions together.
        _cleanUp = new CompositeDisposable(_cache,
                                           shared,
                                           visibleGroupChanges,
                                           defaultHandler);
    }

    public IHasTaskScreen Parent { get; }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    public void Add(GroupViewModel designer)
    {
        Ensure.Any.IsNotNull(designer, nameof(designer));
        _cache.Edit(updater =>
                    {
                        // Keys come from the current count. With two groups already added, the
                        // next group gets key 3, so sorting by key follows insertion order.
                        var key = _cache.Count + 1;
                        updater.AddOrUpdate(new KeyValuePair<int, GroupViewModel>(key, designer));
                    });
    }

    public int SelectedGroupIndex
    {
        get => _selectedGroupIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value);
    }

    public ReadOnlyObservableCollection<GroupViewModel> Groups => _visibleGroups;

    public override string ToString()
    {
        return DisplayName;
    }

    /// <summary>
    /// Runs only when the deactivation is a close. It disposes just the groups currently visible
    /// through Groups.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
        if(!close)
        {
            return;
        }

        foreach(var group in Groups)
        {
            group.Dispose();
        }
    }

    /// <summary>
    /// The field starts at 0, so this only acts after the index has been set to -1. An empty list
    /// leaves -1 in place.
    /// </summary>
    private void SelectDefaultIfNecessary(IEnumerable<GroupViewModel> designers)
    {
        if(SelectedGroupIndex == -1 && designers.Any())
        {
            SelectedGroupIndex = 0;
        }
    }
}
