/*
 * State for resolving merge conflicts: conflicted and staged entries as read-only collections,
 * each with a total and a selected count, plus commands to resolve all or selected conflicts,
 * unstage all or selected entries, and commit with an optional message.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IMergeConflictPanelViewModel : IReactiveObject, IDisposable
{
    ReactiveCommand<Unit, Unit> Commit { get; }
    string? CommitMessage { get; set; }
    int ConflictedCount { get; }
    ReadOnlyObservableCollection<MergeConflictViewModel> ConflictedEntries { get; }
    int ConflictedSelectedCount { get; }
    ReactiveCommand<Unit, Unit> ResolveAll { get; }
    int StagedCount { get; }
    ReadOnlyObservableCollection<FileChangeViewModel> StagedEntries { get; }
    int StagedSelectedCount { get; }
    ReactiveCommand<Unit, Unit> ResolveSelected { get; }
    ReactiveCommand<Unit, Unit> UnstageAll { get; }
    ReactiveCommand<Unit, Unit> UnstageSelected { get; }
}
