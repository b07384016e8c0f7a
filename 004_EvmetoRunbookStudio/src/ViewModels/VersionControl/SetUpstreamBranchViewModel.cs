/*
 * Lets the user pick a remote and a remote branch name for a local branch, then sets that as the
 * branch's upstream. The constructor binds the remote list, sorted by name, to the main thread.
 * Every change to that list reruns the default-remote choice. It also pre-fills the branch name
 * from the branch's tracking state. Saving passes the chosen remote, branch and name to the branch
 * service and keeps the branch object it returns; validation requires a remote and a non-empty
 * name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class SetUpstreamBranchViewModel : SaveDialogWindowBase
{
    private static readonly SetUpstreamValidator Validator = new();
    private readonly ReadOnlyObservableCollection<GitRemote> _remotes;
    private readonly IGitBranchService _gitBranches;
    private readonly IDisposable _cleanUp;
    private string _branchName = string.Empty;
    private GitRemote? _remote;

    public SetUpstreamBranchViewModel(GitBranch localBranch, IMessageService messageService, IGitBranchService gitBranches, IGitRemoteService gitRemotes)
        : base(messageService)
    {
        Branch = Ensure.Any.IsNotNull(localBranch);
        _gitBranches = Ensure.Any.IsNotNull(gitBranches);

        // This subscription is the one Dispose releases. Because each changeset re-selects the
        // default remote, a remote the user picked is replaced whenever the remote list changes.
        _cleanUp = gitRemotes.Connect()
            .Sort(SortExpressionComparer<GitRemote>.Ascending(remote=> remote.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _remotes)
            .Subscribe(_ => SelectDefaultRemote());


        using (SuppressChangeNotifications())
        {
            // A tracking branch starts from its tracked branch's friendly name run through
            // ParseBranchName; an untracked branch starts from its own friendly name.
            // Notifications are suppressed so the pre-fill raises no property change during
            // construction.
            BranchName = Branch.IsTracking
                                        ? Branch.TrackedBranchFriendlyName.ParseBranchName()
                                        : Branch.FriendlyName;
        }
    }

    public GitBranch Branch { get; private set; }

    public string BranchName
    {
        get => _branchName;
        set => this.RaiseAndSetIfChanged(ref _branchName, value);
    }

    public GitRemote? Remote
    {
        get => _remote;
        set => this.RaiseAndSetIfChanged(ref _remote, value);
    }

    // NB needs to be a ReadOnlyObservableCollection to work in the Infragistics grids with
    // forced UI sync
    public ReadOnlyObservableCollection<GitRemote> Remotes => _remotes;

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        // The null-forgiving Remote relies on a remote having been chosen; the validator's NotNull
        // rule is what rejects a missing one. Branch is replaced by the service's returned branch,
        // so later reads see the updated tracking state.
        Branch = _gitBranches.SetUpstreamBranch(Remote!, Branch, BranchName);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private void SelectDefaultRemote()
    {
        // A tracking branch gets the remote whose name matches its RemoteName ignoring case, or
        // null if none matches; otherwise the first remote alphabetically, or null when there are
        // none.
        Remote = Branch.IsTracking
            ? Remotes.FirstOrDefault(remote => remote.Name.EqualsIgnoreCase(Branch.RemoteName))
            : Remotes.FirstOrDefault();
    }

    #region Validators
    /// <summary>
    /// One static instance serves every dialog; its two rules produce the messages shown when
    /// Remote is null or BranchName is empty.
    /// </summary>
    private class SetUpstreamValidator : AbstractValidator<SetUpstreamBranchViewModel>
    {
        public SetUpstreamValidator()
        {
            RuleFor(x => x.Remote)
                .NotNull()
                .WithMessage("You must select a remote.");

            RuleFor(x => x.BranchName)
                .NotEmpty()
                .WithMessage("You must specify a name for the remote branch.");
        }
    }
    #endregion

}
