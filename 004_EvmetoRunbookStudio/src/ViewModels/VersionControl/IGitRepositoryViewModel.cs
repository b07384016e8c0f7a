/*
 * One entry in a list of git repositories: its name, path, pin state and the time it was last
 * opened, which may be unknown, plus commands to open, pin or unpin, remove, copy its path and
 * show its location.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IGitRepositoryViewModel
{
    ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

    bool IsPinned { get; set; }

    DateTimeOffset? LastOpened { get; }

    string Name { get; }

    ReactiveCommand<Unit, Unit> Open { get; }

    ReactiveCommand<Unit, Unit> OpenFileLocation { get; }

    string Path { get; }

    ReactiveCommand<Unit, Unit> Pin { get; }

    ReactiveCommand<Unit, Unit> Remove { get; }

    ReactiveCommand<Unit, Unit> RemoveUnpinned { get; }

    ReactiveCommand<Unit, Unit> Unpin { get; }
}
