/*
 * Builds the grouped recent-file list from the document manager's RecentFiles source and forwards
 * add-or-update, remove, clear and open actions back to it. The pipeline sorts files pinned first
 * and then newest first, and groups them by the status from RecentFileGroupSelector. It wraps each
 * group in a RecentFileGroupViewModel that refers back to this list, then orders the groups by
 * their Order value. The forwarding methods change only the source, and the pipeline then updates
 * the bound groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Helpers;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class RecentFileListViewModel : ReactiveObject, IDisposable
{
    private readonly ReadOnlyObservableCollection<RecentFileGroupViewModel> _recentFiles;
    private readonly IDocumentManager _documentManager;
    private readonly IDisposable _cleanup;

    public RecentFileListViewModel(IDocumentManager documentManager, IMessageService messageService)
    {
        _documentManager = EnsureThat.EnsureArg.IsNotNull(documentManager, nameof(documentManager));

        // DisposeMany disposes each group view model when its group leaves the list or the
        // subscription ends, which also ends that group's own subscription.
        var sub = _documentManager.RecentFiles.Connect()
            .Sort(
                SortExpressionComparer<RecentFileInfo>.Descending(x => x.IsPinned)
                .ThenByDescending(x => x.LastOpened))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .GroupOn(RecentFileGroupSelector)
            .Transform(group => new RecentFileGroupViewModel(this, group, messageService))
            .Sort(SortExpressionComparer<RecentFileGroupViewModel>.Ascending(x => x.Order))
            .Bind(out _recentFiles)
            .DisposeMany()
            .Subscribe();

        _cleanup = new CompositeDisposable
        {
            sub
        };
    }

    public ReadOnlyObservableCollection<RecentFileGroupViewModel> RecentFiles => _recentFiles;

    public void AddOrUpdate(RecentFileInfo item)
    {
        _documentManager.AddOrUpdate(item);
    }

    public void Remove(RecentFileInfo item)
    {
        _documentManager.Remove(item);
    }

    public void ClearUnpinnedDocuments()
    {
        _documentManager.ClearUnpinnedDocuments();
    }

    public async Task OpenRunbookAsync(string filePath)
    {
        await _documentManager.OpenRunbookAsync(filePath);
    }

    private static RecentlyUsedStatus RecentFileGroupSelector(RecentFileInfo item)
    {
        // Pinned takes priority over age: a pinned file opened long ago still lands in the Pinned
        // group. Only unpinned files are grouped by their LastOpened time.
        return item.IsPinned ? RecentlyUsedStatus.Pinned : item.LastOpened.GetRecentlyUsedStatus();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _cleanup.Dispose();
    }
}
