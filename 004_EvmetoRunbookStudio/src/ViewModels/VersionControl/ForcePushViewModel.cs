/*
 * Backs the dialog offered for a branch that needs a forced push, with two ways out: pull and then
 * push normally, or force-push the branch. Each command sets DialogResult to true only when its
 * task completes. A failure goes to ShowError and leaves DialogResult unset.
 */
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using MergeStrategy = Evmeto.RunbookStudio.VersionControl.MergeStrategy;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class ForcePushViewModel : DialogWindowBase
{
    private readonly ITeamService _teamService;
    private readonly GitBranch _branch;

    public ForcePushViewModel(IMessageService messageService, ITeamService teamService, GitBranch branch) : base(messageService)
    {
        _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        _branch = Ensure.Any.IsNotNull(branch, nameof(branch));

        BranchName = branch.CanonicalName;
        TrackedBranch = branch.TrackedBranchCanonicalName;

        Pull = ReactiveCommand.CreateFromTask(OnPullAsync);

        Pull.Subscribe(_ =>
        {
            DialogResult = true;
        });

        Pull.ThrownExceptions.Subscribe(ShowError);

        // Unlike Pull, the force push shows no busy cursor.
        ForcePush = ReactiveCommand.CreateFromTask(async _ =>
        {
            await teamService.ForcePushAsync(branch);
        });

        ForcePush.Subscribe(_ =>
        {
            DialogResult = true;
        });

        ForcePush.ThrownExceptions.Subscribe(ShowError);
    }

    private async Task OnPullAsync()
    {
        using (ShowBusyCursor())
        {
            // The pull runs first so remote changes are merged locally before pushing; if it
            // throws, the push is never attempted.
            await _teamService.PullAsync(MergeStrategy.Default);
            await _teamService.PushAsync(_branch);
        }
    }

    public string BranchName { get; }

    public ReactiveCommand<Unit, Unit> ForcePush { get; }

    public ReactiveCommand<Unit, Unit> Pull { get; }

    public string TrackedBranch { get; }
}
