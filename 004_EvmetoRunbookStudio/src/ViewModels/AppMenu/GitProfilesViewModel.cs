/*
 * Maintains the git profiles menu. It turns the team service's profile cache into per-profile view
 * models, sorts them with "Default" first and the rest by name, and binds them to Profiles on the
 * UI scheduler. SelectedItem and the service's ActiveProfile are kept in step in both directions.
 * Each child's Delete and Update executions are merged into one stream per command and handled
 * here with dialogs. After adding a profile, or updating the active one, the menu selects it once
 * its view model is present in the cache.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class GitProfilesViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Keyed by string; SelectWhenLoaded looks up entries by ProfileName.
    /// </summary>
    private readonly IObservableCache<GitProfileViewModel, string> _transformedCache;
    private readonly ReadOnlyObservableCollection<GitProfileViewModel> _profiles;
    /// <summary>
    /// Assigning a new subscription disposes the previous one, so only the latest pending selection
    /// watch stays alive.
    /// </summary>
    private readonly SerialDisposable _autoSelector = new SerialDisposable();
    private readonly CompositeDisposable _cleanUp;
    private readonly IDialogService _dialogService;
    private readonly ITeamService _teamService;
    private GitProfileViewModel? selectedItem;

    public GitProfilesViewModel(IDialogService dialogService, IMessageService messageService, ITeamService teamService, IViewModelFactory viewModelFactory)
    {
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(messageService, nameof(messageService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        Add = ReactiveCommand.Create(OnAddProfile);

        // DisposeMany disposes each child view model when it leaves the cache or when the cache is
        // disposed.
        _transformedCache = _teamService.Profiles.Connect()
                                        .Transform(viewModelFactory.GitProfileViewModel)
                                        .DisposeMany()
                                        .AsObservableCache();

        // Descending on the boolean puts "Default" first, then names ascending: Work, Default,
        // Alpha becomes Default, Alpha, Work.
        IDisposable profileList = _transformedCache.Connect()
                                         .Sort(SortExpressionComparer<GitProfileViewModel>
                                                      .Descending(x => x.ProfileName
                                                                    .Equals("Default", StringComparison.Ordinal))
                                                      .ThenByAscending(x => x.ProfileName))
                                         .ObserveOn(RxSchedulers.MainThreadScheduler)
                                         .Bind(out _profiles)
                                         .Subscribe();

        // Remove profiles when deleted
        IDisposable deleteWatcher = Profiles
                                    .ToObservableChangeSet()
                                    .AutoRefreshOnObservable(profile => profile.Delete)
                                    .MergeMany(x => x.Delete.Select(_ => x))
                                    .Subscribe(OnRemoveProfile);

        // Edit profiles when updated
        IDisposable updateWatcher = Profiles
                                    .ToObservableChangeSet()
                                    .AutoRefreshOnObservable(profile => profile.Update)
                                    .MergeMany(x => x.Update.Select(_ => x))
                                    .Subscribe(OnUpdateProfile);

        // Select active profile in Profile Menu (initial load)
        IDisposable activeProviderWatcher = this.WhenAnyValue(x => x._teamService.ActiveProfile)
                                                .Throttle(TimeSpan.FromMilliseconds(100d), RxSchedulers.MainThreadScheduler)
                                                .Select(profile => Profiles.FirstOrDefault(vm => vm.Profile == profile))
                                                .BindTo(this, x => x.SelectedItem);

        // Select profile in Profile menu (ui-driven)
        this.WhenAnyValue(x => x.SelectedItem)
            .Skip(1)
            .Subscribe(x => _teamService.ActiveProfile = x?.Profile);

        _cleanUp = new CompositeDisposable(_transformedCache, _autoSelector, profileList, activeProviderWatcher);
    }

    public ReactiveCommand<Unit, Unit> Add { get; }

    public ReadOnlyObservableCollection<GitProfileViewModel> Profiles => _profiles;

    public GitProfileViewModel? SelectedItem
    {
        get => selectedItem;
        set => this.RaiseAndSetIfChanged(ref selectedItem, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    private void OnAddProfile()
    {
        // Passing null asks the dialog for a new profile; an empty result means the dialog was
        // cancelled.
        var outputProfile = _dialogService.Team.ShowAddOrUpdateProfileDialog(null);

        if (!outputProfile.HasValue)
        {
            return;
        }

        // The view model may not exist yet, so SelectWhenLoaded sets SelectedItem when the cache
        // produces it.
        _teamService.ActiveProfile = outputProfile.Value;
        SelectWhenLoaded(outputProfile.Value);
    }

    private void OnRemoveProfile(GitProfileViewModel item)
    {
        string message = $"Do you really want to delete the '{item}' profile?";

        // Only an explicit No stops the deletion; any other result continues.
        if (_dialogService.ShowYesOrNo(message) == MessageBoxResult.No)
        {
            return;
        }

        // If this is the current profile, select the first other one in the list
        if (item.Profile == _teamService.ActiveProfile)
        {
            // The first other entry in sorted order, so usually "Default"; if the item is the only
            // profile, ActiveProfile becomes null.
            _teamService.ActiveProfile = Profiles
                                        .FirstOrDefault(x => x != item)
                                       ?.Profile;
        }

        // Removing the profile from the service cache also removes its view model from Profiles
        // and disposes it.
        _teamService.Profiles.Remove(item.Profile);
    }

    private void OnUpdateProfile(GitProfileViewModel item)
    {
        // Captured before the dialog opens; afterwards the active profile is re-selected by name,
        // so the menu points at the view model the cache holds for that name.
        bool isCurrentProfile = item.Profile == _teamService.ActiveProfile;

        _dialogService.Team.ShowAddOrUpdateProfileDialog(item.Profile);

        if (isCurrentProfile)
        {
            SelectWhenLoaded(item.Profile);
        }
    }

    private void SelectWhenLoaded(GitProfile profile)
    {
        // Each change the cache reports for that name sets SelectedItem. The constructor's
        // SelectedItem subscription then writes that profile back to ActiveProfile. The watch
        // lasts until it is replaced or disposed.
        _autoSelector.Disposable = _transformedCache.Watch(profile.ProfileName)
                                                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                                                    .Subscribe(change => { SelectedItem = change.Current; });
    }
}
