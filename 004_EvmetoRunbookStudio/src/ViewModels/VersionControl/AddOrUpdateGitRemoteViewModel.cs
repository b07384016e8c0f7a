/*
 * Backs a dialog that either adds a new git remote or edits an existing one held in the team
 * service's Remotes cache. The constructor mirrors all remotes into AllRemotes on the main thread,
 * which the validator uses for its name-uniqueness rule, then pre-fills Name and Url without
 * raising change notifications. DoSave takes one of three paths: rename an edited remote, create a
 * new one, or update an existing remote's URL. Disposing the view model ends the cache
 * subscription.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class AddOrUpdateGitRemoteViewModel : SaveDialogWindowBase
{
    private const string DefaultRemoteName = "origin";

    private static readonly Validator ValidatorInstance = new();

    /// <summary>
    /// Filled by Bind in the constructor and kept in step with the cache until _cleanUp is
    /// disposed.
    /// </summary>
    private readonly ReadOnlyObservableCollection<GitRemote> _allRemotes;
    private readonly CompositeDisposable _cleanUp = [];
    private readonly ITeamService _teamService;
    private string _name;
    private string _url;

    public AddOrUpdateGitRemoteViewModel(
        ITeamService teamService,
        IMessageService messageService,
        GitRemote? gitRemote = null)
        : base(messageService)
    {
        _teamService = Ensure.Any.IsNotNull(teamService);

        // Null means create mode; DoSave assigns the new remote here so later saves update it
        // instead of adding another.
        Remote = gitRemote;

        _teamService.Remotes.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _allRemotes)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Suppressed so pre-filling the fields does not emit property-change notifications during
        // construction.
        using (SuppressChangeNotifications())
        {
            // A new remote is named "origin" only when the repository has no remotes yet;
            // otherwise the name starts empty and the user must supply one.
            Name = gitRemote?.Name ?? GetDefaultRemoteName();
            Url = gitRemote?.Url.AbsoluteUri ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets a list of all remotes.
    /// </summary>
    public ReadOnlyObservableCollection<GitRemote> AllRemotes => _allRemotes;

    /// <summary>
    /// Gets the name of the remote.
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Gets the remote being edited, if any.
    /// </summary>
    public GitRemote? Remote { get; private set; }

    /// <summary>
    /// Gets the URL of the remote.
    /// </summary>
    public string Url
    {
        get => _url;
        set => this.RaiseAndSetIfChanged(ref _url, value);
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // Disposed first so the binding to the remotes cache stops before the base class tears
        // down.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <inheritdoc/>
    protected override Task DoSave()
    {
        // An edited remote whose name changed takes this path: its URL is updated in the cache
        // under the old name, then the entry is renamed to the new one.
        if (Remote is not null &&
            Remote.Name.NotEquals(Name, StringComparison.Ordinal))
        {
            Remote.Url = new Uri(Url);
            _teamService.Remotes.AddOrUpdate(Remote);
            _teamService.Remotes.Rename(Remote, Name);

            return Task.CompletedTask;
        }

        if (Remote is null)
        {
            // A new remote uses the same URL for fetch and push; new Uri throws on text that is
            // not an absolute URI, the same condition the Url rule checks.
            var newRemote = new GitRemote(_teamService.ActiveRepository, Name)
            {
                Url = new Uri(Url),
                PushUrl = new Uri(Url)
            };

            Remote = newRemote;
        }
        else
        {
            Remote.Url = new Uri(Url);
        }

        _teamService.Remotes.AddOrUpdate(Remote);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    protected override async Task<ValidationResult> DoValidate() =>
        await ValidatorInstance.ValidateAsync(this);

    /// <summary>
    /// Reads the cache count directly rather than AllRemotes, which may not be populated yet when
    /// the constructor calls this.
    /// </summary>
    private string GetDefaultRemoteName() =>
        _teamService.Remotes.ItemCount == 0
            ? DefaultRemoteName
            : string.Empty;

    private sealed class Validator : AbstractValidator<AddOrUpdateGitRemoteViewModel>
    {
        public Validator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("You must provide a name for the remote.");

            // Case-insensitive, so "Origin" clashes with "origin"; the remote being edited is
            // excluded so keeping its own name passes, and the error is reported against Name.
            RuleFor(x => x)
                .Must(vm => !vm.AllRemotes.Any(
                    remote => remote != vm.Remote &&
                              remote.Name.EqualsIgnoreCase(vm.Name)))
                .WithMessage("You must provide a unique name for the remote.")
                .OverridePropertyName("Name");

            RuleFor(x => x.Url)
                .Must(x => Uri.TryCreate(x, UriKind.Absolute, out _))
                .WithMessage("You must provide a valid URL.");
        }
    }
}
