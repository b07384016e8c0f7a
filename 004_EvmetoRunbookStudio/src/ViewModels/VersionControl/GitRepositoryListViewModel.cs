/*
 * Lists every known repository in sections. A single published stream from the repository cache
 * feeds two subscribers: one groups the repositories by recently-used status into group view
 * models ordered by Position, and the other counts them for RepositoryCount. Both are attached
 * before the shared source is connected. The Browse command opens a folder picker and opens the
 * chosen repository.
 */
using DynamicData.Aggregation;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using EnsureThat;
using DynamicData.Binding;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;
/// <summary>
/// <see cref="ReactiveObject"/> that wraps all <see cref="GitRepository"/>.
/// </summary>
public sealed class GitRepositoryListViewModel : ReactiveObject
{
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<GitRepositoryGroupViewModel> _repositories;
    private readonly ObservableAsPropertyHelper<int> _repositoryCount;

    public GitRepositoryListViewModel(IDialogService dialogService, ITeamService teamService, IViewModelFactory viewModelFactory)
    {
        Ensure.Any.IsNotNull(teamService, nameof(teamService));
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // A null or empty path, as from a cancelled picker, is ignored.
        Browse = ReactiveCommand.Create(() =>
        {
            var path = dialogService.ShowOpenFolderDialog();

            if (!string.IsNullOrEmpty(path))
                teamService.OpenRepository(path);
        });

        var repositories = teamService.Repository
                                      .AllRepositories
                                      .Connect()
                                      .Publish();

        // Pinned repositories sort first, then the newest opened, with a missing LastOpened
        // treated as oldest. ObserveOn comes before Group, so the groups and their view models are
        // made on the main thread.
        repositories.Sort(SortExpressionComparer<GitRepository>.Descending(x => x.IsPinned)
                                                               .ThenByDescending(x => x.LastOpened ?? DateTimeOffset.MinValue))
                     .ObserveOn(RxSchedulers.MainThreadScheduler)
                     .Group(SelectStatus)
                     .Transform(viewModelFactory.GitRepositoryGroupViewModel)
                     .Sort(SortExpressionComparer<GitRepositoryGroupViewModel>.Ascending(x => x.Position))
                     .Bind(out _repositories)
                     .DisposeMany()
                     .Subscribe()
                     .DisposeWith(_cleanUp);

        // Counts every repository across all groups and exposes the count as RepositoryCount.
        repositories.ForAggregation()
                    .Count()
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .ToProperty(this, x => x.RepositoryCount, out _repositoryCount)
                    .DisposeWith(_cleanUp);

        // Connecting after both subscribers are attached lets them receive the same initial change
        // set.
        repositories.Connect()
                    .DisposeWith(_cleanUp);
    }
    public ReactiveCommand<Unit, Unit> Browse { get; }

    public ReadOnlyObservableCollection<GitRepositoryGroupViewModel> Repositories => _repositories;

    public int RepositoryCount => _repositoryCount.Value;

    public void Dispose() => _cleanUp.Dispose();

    /// <summary>
    /// Pinned takes precedence over recency, so a pinned repository last opened long ago still goes
    /// to Pinned. For the others, LastOpened, which may be null, decides the group.
    /// </summary>
    private static RecentlyUsedStatus SelectStatus(GitRepository item) => item.IsPinned ? RecentlyUsedStatus.Pinned : item.LastOpened.GetRecentlyUsedStatus();
}
