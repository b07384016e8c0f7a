/*
 * Toolbox group that lists the built-in runbook control activities and filters them by search
 * text. The entries sit in a DynamicData source list whose pipeline sorts them by Order, applies
 * the latest predicate pushed to a subject, and binds the result on the main thread to the
 * collection that Children returns. Search pushes a new name predicate and sets IsSearching, and a
 * second subscription combines that flag with the throttled match count to hide, show or expand
 * the group. The lists, subscriptions and subject are all held in one CompositeDisposable that
 * Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class WorkflowResourcesViewModel : ResourceViewModel, IDisposable
{
    private readonly CompositeDisposable _cleanUp;
    private readonly SourceList<ResourceViewModel> _sourceList;
    private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
    private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable;
    private bool _isSearching;

    public WorkflowResourcesViewModel(ToolboxViewModel parent, IMessageService messageService) : base("RUNBOOK CONTROL", messageService)
    {
        // The subject is created first because the Filter step in the pipeline below subscribes to
        // it.
        _searchObservable = new Subject<Func<ResourceViewModel, bool>>();

        EnsureArg.IsNotNull(parent, nameof(parent));

        // Create the source list from the base activities
        _sourceList = new SourceList<ResourceViewModel>();
        _sourceList.AddRange(new[] 
        { 
            new WorkflowAssetViewModel("Junction", parent, () => new JunctionActivity(), messageService),
            new WorkflowAssetViewModel("Code", parent, () => new WorkflowScriptActivity(), messageService),
        });

        IObservableList<ResourceViewModel> onlyActivities = _sourceList.Connect()
                                                                       .Sort(SortExpressionComparer<ResourceViewModel>
                                                                                 .Ascending(x => x.Order))
                                                                       .Filter(_searchObservable)
                                                                       .Transform(x => x)
                                                                       .AsObservableList();

        IDisposable bindingDisposable = onlyActivities.Connect()
                                                      .ObserveOn(RxSchedulers.MainThreadScheduler)
                                                      .Bind(out _visible)
                                                      .Subscribe();

        IDisposable componentSearchDisposable = this.WhenAnyValue(x => x.IsSearching)
                                                    .CombineLatest(
                                                        onlyActivities.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)),
                                                        (isForceExpand, matchingCount) => (isForceExpand, matchingCount > 0))
                                                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                                                    .Subscribe(x =>
                                                    {
                                                        // While searching, the group is shown and expanded
                                                        // only when something matches: 0 matches hides it,
                                                        // and 2 matches shows and expands it. Without search
                                                        // text, the group is always shown and IsExpanded is
                                                        // left as it was.
                                                        if (x.isForceExpand)
                                                        {
                                                            IsExpanded = IsVisible = x.Item2;
                                                        }
                                                        else
                                                        {
                                                            IsVisible = true;
                                                        }
                                                    });

        // Start showing everything
        _searchObservable.OnNext(_ => true);

        // Gathering the source list, derived list, both subscriptions and the subject here lets
        // Dispose release them all with one call.
        _cleanUp = new CompositeDisposable
            (
                _sourceList,
                onlyActivities,
                bindingDisposable,
                componentSearchDisposable,
                _searchObservable
            );
    }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    /// <summary>
    /// Holds only the sorted entries that pass the current predicate; filtered-out entries remain
    /// in the source list and come back when a later predicate matches them.
    /// </summary>
    public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

    public override void Search(string searchText, TextSearchOptions options)
    {
        // Null or empty text clears IsSearching, which makes the group visible again through the
        // subscription above; the predicate is still replaced with one built from that text.
        IsSearching = !string.IsNullOrEmpty(searchText);
        _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
