/*
 * Runs the version-control menu, switching its displayed panel between a profiles view and an
 * authentication view. Both panels are created once by the factory, and the profiles panel is
 * shown first. The two commands only swap CurrentPanel, so each panel keeps its state between
 * switches. Dispose releases both panels through one CompositeDisposable.
 */
using System.Reactive;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class VersionControlMenuViewModel : ReactiveObject, ITeamMenuViewModel
{
    private readonly CompositeDisposable _cleanUp;
    private object _currentPanel;

    public VersionControlMenuViewModel(
        IDialogService dialogService,
        ITeamService teamService,
        IViewModelFactory viewModelFactory)
    {
        // The dialog and team services are checked but not stored or used elsewhere in this type.
        ArgumentNullException.ThrowIfNull(dialogService);
        ArgumentNullException.ThrowIfNull(teamService);
        ArgumentNullException.ThrowIfNull(viewModelFactory);

        GitProfilesViewModel profiles = viewModelFactory.GitProfilesViewModel();
        GitAuthenticationMenuViewModel authentication = viewModelFactory.GitAuthenticationMenuViewModel();

        _currentPanel = profiles;

        Profiles = ReactiveCommand.Create(() => { CurrentPanel = profiles; });
        Authentication = ReactiveCommand.Create(() => { CurrentPanel = authentication; });

        // The menu owns both panels and disposes them, whichever one is showing.
        _cleanUp = new CompositeDisposable(profiles, authentication);
    }

    public ReactiveCommand<Unit, Unit> Authentication { get; }

    public ReactiveCommand<Unit, Unit> Profiles { get; }

    public object CurrentPanel
    {
        get => _currentPanel;
        // The setter is private, so the panel changes only through the two commands.
        private set => this.RaiseAndSetIfChanged(ref _currentPanel, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }
}
