/*
 * Wraps one git profile for display. It copies the profile's names and email once, tracks whether
 * the profile is the team service's active profile, and exposes Delete and Update commands. The
 * commands do nothing themselves; a parent list subscribes to their executions. Delete is enabled
 * only while the profile is neither named "Default" nor active.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class GitProfileViewModel : ReactiveObject, IDisposable
{
    private readonly ObservableAsPropertyHelper<bool> _isActive;
    private readonly CompositeDisposable _cleanUp;
    private readonly ITeamService _teamService;
    private string profileName;

    public GitProfileViewModel(GitProfile profile, ITeamService teamService)
    {
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        Profile = Ensure.Any.IsNotNull(profile, nameof(profile));
        // One-time snapshot taken at construction; IsCurrent below follows later changes to
        // ActiveProfile.
        IsCurrentProfile = teamService.ActiveProfile == profile;

        ProfileName = profile.ProfileName;
        Name = profile.Name;
        Email = profile.Email;

        // Re-evaluates IsCurrent each time the service's ActiveProfile changes, comparing it with
        // this profile.
        _isActive = this.WhenAnyValue(x => x._teamService.ActiveProfile)
                        .Select(x => x == profile)
                        .ToProperty(this, x => x.IsCurrent);

        // The Default check is computed once and is ordinal, so "default" does not count. A
        // profile named "Work" becomes deletable only while it is not active.
        var deleteCanExecute = Observable.CombineLatest(Observable.Return(profile.ProfileName.Equals("Default", StringComparison.Ordinal)),
                                                        this.WhenAnyValue(x => x.IsCurrent),
                                                        (isDefault, isCurrent) => isDefault == false && isCurrent == false);

        Delete = ReactiveCommand.Create(() => { }, deleteCanExecute);
        Update = ReactiveCommand.Create(() => { });

        // Only the IsCurrent helper is disposed here.
        _cleanUp = new CompositeDisposable(_isActive);
    }

    public bool IsCurrent => _isActive.Value;

    public bool IsCurrentProfile { get; }

    public GitProfile Profile { get; }

    public string ProfileName
    {
        get => profileName;
        set => this.RaiseAndSetIfChanged(ref profileName, value);
    }

    public string Name { get; }

    public string Email { get; }

    public ReactiveCommand<Unit, Unit> Update { get; }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Returns ProfileName, which the parent list places in its delete confirmation text.
    /// </summary>
    public override string ToString() => ProfileName;
}
