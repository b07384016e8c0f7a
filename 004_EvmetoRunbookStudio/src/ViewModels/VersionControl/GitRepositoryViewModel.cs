/*
 * Wraps one recently used repository for display and offers commands to open it, copy its path,
 * show its folder, remove it or all unpinned repositories, and pin or unpin it. Name, Path and
 * LastOpened are copied from the model once at construction. Pin state changes are written back to
 * the model and saved through the team service's AddOrUpdate.
 */
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;
/// <summary>
/// <see cref="ReactiveObject"/> which wraps a <see cref="GitRepository"/>.
/// </summary>
public sealed class GitRepositoryViewModel : ReactiveObject, IGitRepositoryViewModel
{
    private bool _isPinned;

    public GitRepositoryViewModel(GitRepository repository, IDialogService dialogService, IFileService fileService, ITeamService teamService)
    {
        Ensure.Any.IsNotNull(repository, nameof(repository));
        Ensure.Any.IsNotNull(fileService, nameof(fileService));
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(teamService, nameof(teamService));

        IsPinned = repository.IsPinned;
        // The last path segment is used, so "C:\src\tools" shows as "tools".
        Name = System.IO.Path.GetFileName(repository.Path);
        LastOpened = repository.LastOpened;
        Path = repository.Path;

        CopyPathToClipboard = ReactiveCommand.Create(() =>
        {
            fileService.CopyTextToClipboard(Path);
        });

        Open = ReactiveCommand.Create(() =>
        {
            teamService.OpenRepository(Path);
        });
        Open.ThrownExceptions
            .Subscribe(e => dialogService.ShowError(e.Message));

        OpenFileLocation = ReactiveCommand.Create(() =>
        {
            fileService.OpenFolderLocation(Path);
        });

        Remove = ReactiveCommand.Create(() =>
        {
            teamService.Repository.Remove(repository);
        });
        Remove.ThrownExceptions
              .Subscribe(e => dialogService.ShowError(e.Message));

        // Works on the whole repository list, not just this item.
        RemoveUnpinned = ReactiveCommand.Create(teamService.Repository.RemoveUnpinnedRepositories);

        // Enabled only while IsPinned is false. It changes the model and saves it directly,
        // without setting this view model's IsPinned.
        Pin = ReactiveCommand.Create(() =>
        {
            repository.IsPinned = true;
            teamService.Repository.AddOrUpdate(repository);
        }, this.WhenAnyValue(x => x.IsPinned).Select(x => !x));

        Unpin = ReactiveCommand.Create(() =>
        {
            repository.IsPinned = false;
            teamService.Repository.AddOrUpdate(repository);
        }, this.WhenAnyValue(x => x.IsPinned));

        // Skip(1) drops the value WhenAnyValue gives on subscribe, so construction does not save
        // the model. Any later change to IsPinned, for example from a bound toggle going from
        // false to true, sets the model's flag and saves it.
        this.WhenAnyValue(x => x.IsPinned)
            .Skip(1)
            .Subscribe(x =>
            {
                repository.IsPinned = x;
                teamService.Repository.AddOrUpdate(repository);

            });
    }

    public bool IsPinned
    {
        get => _isPinned; set
        {
            this.RaiseAndSetIfChanged(ref _isPinned, value);

        }
    }

    public string Name { get; }
    public DateTimeOffset? LastOpened { get; }
    public string Path { get; }
    public ReactiveCommand<Unit, Unit> Open { get; }
    public ReactiveCommand<Unit, Unit> RemoveUnpinned { get; }
    public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
    public ReactiveCommand<Unit, Unit> OpenFileLocation { get; }
    public ReactiveCommand<Unit, Unit> Pin { get; }
    public ReactiveCommand<Unit, Unit> Remove { get; }
    public ReactiveCommand<Unit, Unit> Unpin { get; }
}
