/*
 * Builds one recently-used group of repositories, such as Pinned, as a named section. Its items
 * are repository view models made from the group's own cache, sorted newest-opened first and bound
 * on the main thread. The Position value lets the parent list order the groups.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Helpers;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using EnsureThat;
using DynamicData.Binding;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;
/// <summary>
/// <see cref="ReactiveObject"/> wrapping a recently used group to filter the items.
/// </summary>

public sealed class GitRepositoryGroupViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<GitRepositoryViewModel> _repositories;

    public GitRepositoryGroupViewModel(IGroup<GitRepository, string, RecentlyUsedStatus> group, IViewModelFactory viewModelFactory)
    {
        Ensure.Any.IsNotNull(group, nameof(group));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // Position is the enum's integer value, and the list view model sorts the groups ascending
        // by it.
        Name = group.Key.GetDescription();
        Position = (int) group.Key;

        // Subscribe on the group cache so we only get a change when the cache is changed.
        group.Cache.Connect()
                   .Transform(viewModelFactory.GitRepositoryViewModel)
                   .Sort(SortExpressionComparer<GitRepositoryViewModel>.Descending(x => x.LastOpened))
                   .ObserveOn(RxSchedulers.MainThreadScheduler)
                   .Bind(out _repositories)
                   .DisposeMany()
                   .Subscribe()
                   .DisposeWith(_cleanUp);
    }
    public string Name { get; }

    public int Position { get; }

    public ReadOnlyObservableCollection<GitRepositoryViewModel> Repositories => _repositories;

    /// <summary>
    /// Ends the group's subscription and disposes the repository view models bound from it.
    /// </summary>
    public void Dispose() => _cleanUp.Dispose();
}
