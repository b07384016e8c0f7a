/*
 * Wraps one group of recent files for display, such as the pinned files or a group chosen from the
 * last-opened time. Name comes from the group key's description, and Order from its numeric value,
 * which the parent list sorts groups by. The group's files are sorted newest first and moved to
 * the main thread. Each is then wrapped in a RecentFileViewModel and bound to RecentFiles until
 * Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Helpers;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class RecentFileGroupViewModel : ReactiveObject, IDisposable
{
    private readonly IDisposable _cleanup;
    private readonly ReadOnlyObservableCollection<RecentFileViewModel> _recentFiles;

    public RecentFileGroupViewModel(RecentFileListViewModel parent, IGroup<RecentFileInfo, RecentlyUsedStatus> group, IMessageService messageService)
    {
        EnsureThat.Ensure.Any.IsNotNull(parent, nameof(parent));
        EnsureThat.Ensure.Any.IsNotNull(group, nameof(group));

        Name = group.GroupKey.GetDescription();
        // The enum's numeric value is the sort key the parent list uses, so reordering the enum
        // members reorders the groups on screen.
        Order = (int)group.GroupKey;

        var sub = group.List.Connect()
            .Sort(SortExpressionComparer<RecentFileInfo>.Descending(x => x.LastOpened))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(x => new RecentFileViewModel(parent, x, messageService))
            .Bind(out _recentFiles)
            .Subscribe();

        _cleanup = sub;
    }

    public string Name { get; }

    public int Order { get; }

    public ReadOnlyObservableCollection<RecentFileViewModel> RecentFiles => _recentFiles;

    /// <inheritdoc />
    public void Dispose()
    {
        _cleanup.Dispose();
    }
}
