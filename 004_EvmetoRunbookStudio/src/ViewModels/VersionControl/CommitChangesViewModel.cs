/*
 * Backs the commit dialog. It collects a summary and description, checks them with the shared
 * validator, and on save commits through the team service's Changes, optionally amending. Git
 * profiles come from a DynamicData connection bound on the main thread. Turning amend on stashes
 * the typed text and loads the last commit's message; turning it off restores the stashed text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using LibGit2Sharp;
using ReactiveUI;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using Unit = System.Reactive.Unit;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class CommitChangesViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// SummaryCharsRemaining goes negative once Summary is longer than this; for example, an
    /// 80-character summary gives -8.
    /// </summary>
    private const int MaxCommitSummaryLength = 72;
    private static readonly CommitChangesValidator Validator = new();
    private readonly CompositeDisposable _cleanUp;

    private readonly IDialogService _dialogService;
    private readonly ReadOnlyObservableCollection<GitProfile> _profiles;
    private readonly ObservableAsPropertyHelper<int> _summaryCharsRemaining;
    private readonly ITeamService _teamService;
    private string _savedDescription = string.Empty;
    private string _savedSummary = string.Empty;

    private string description = string.Empty;
    private bool isAmending;
    private GitProfile? profile;
    private string summary = string.Empty;

    public CommitChangesViewModel(
        IDialogService dialogService,
        IMessageService messageService,
        ITeamService teamService) : base(messageService)
    {
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

        AddProfile = ReactiveCommand.Create(OnAddProfile);

        IsDetachedHead = _teamService.Branches.Head.IsDetached;

        // Each change set from the profiles list assigns the service's active profile to Profile,
        // replacing any choice made in the dialog.
        var profilesConnection = _teamService.Profiles
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _profiles)
            .Do(_ => Profile = _teamService.ActiveProfile)
            .Subscribe();

        // Skip(1) drops the value WhenAnyValue emits on subscription, so OnAmend runs only on real
        // toggles and does not overwrite the fields at construction.
        this.WhenAnyValue(x => x.IsAmending)
            .Skip(1)
            .Subscribe(_ => OnAmend());

        _summaryCharsRemaining = this
            .WhenAnyValue(x => x.Summary)
            .Select(x => MaxCommitSummaryLength - x.Length)
            .ToProperty(this, x => x.SummaryCharsRemaining, scheduler: RxSchedulers.MainThreadScheduler);

        _cleanUp = new CompositeDisposable(profilesConnection, _summaryCharsRemaining);
    }

    public ReactiveCommand<Unit, Unit> AddProfile { get; }

    public string Description
    {
        get => description;
        set => this.RaiseAndSetIfChanged(ref description, value);
    }

    public bool IsAmending
    {
        get => isAmending;
        set => this.RaiseAndSetIfChanged(ref isAmending, value);
    }

    public bool IsDetachedHead { get; }

    public GitProfile? Profile
    {
        get => profile;
        set => this.RaiseAndSetIfChanged(ref profile, value);
    }

    public IEnumerable<GitProfile> Profiles => _profiles;

    public string Summary
    {
        get => summary;
        set => this.RaiseAndSetIfChanged(ref summary, value);
    }

    public int SummaryCharsRemaining => _summaryCharsRemaining.Value;

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Commit is called synchronously, so the returned task is already completed.
    /// </summary>
    protected override Task DoSave()
    {
        var commitMessage = FormatCommitMessage();

        _teamService.Changes.Commit(commitMessage, IsAmending);

        return Task.CompletedTask;
    }

    protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private string FormatCommitMessage()
    {
        var message = new StringBuilder();
        // Example: a summary of "  Fix parser.. " becomes "Fix parser", because Trim runs first
        // and TrimEnd then removes every trailing period.
        var shortMessage = Summary.Trim().TrimEnd('.');

        // The summary is always followed by a blank line, so without a description the message
        // ends with two line breaks.
        message.AppendLine(shortMessage).AppendLine();

        if (Description.IsNullOrWhiteSpace())
        {
            return message.ToString();
        }

        message.AppendLine(Description.Trim());

        return message.ToString();
    }

    private void OnAddProfile()
    {
        _dialogService.ShowAddOrUpdateGitProfileDialog()
            .IfHasValue(profile => _teamService.ActiveProfile = profile);
    }

    private void OnAmend()
    {
        if (IsAmending)
        {
            _savedSummary = Summary;
            _savedDescription = Description;

            // ValueOrDefault gives null when there is no last commit. The early return then leaves
            // Summary and Description as typed, although they have already been stashed.
            var lastCommit = _teamService.Changes.GetLastCommit().ValueOrDefault();

            if (lastCommit is null)
            {
                return;
            }

            Summary = lastCommit.ShortMessage;
            Description = lastCommit.Message.SkipFirstLine();
        }
        else
        {
            // Restores the text typed before amend was turned on; both stashed fields start empty.
            Summary = _savedSummary;
            Description = _savedDescription;
        }
    }
}
