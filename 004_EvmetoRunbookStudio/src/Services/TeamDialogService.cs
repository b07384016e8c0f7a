/*
 * Shows modal dialogs for git branch, tag, profile and history tasks. Each method builds a view
 * model through the factory, shows it through the dialog service and disposes it when the method
 * returns. A true result yields the edited value read from the view model; any other result
 * returns null as the Optional.
 */
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces.Services;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Services;

public sealed class TeamDialogService : ITeamDialogService
{
    private readonly IViewModelFactory _viewModelFactory;
    private readonly IDialogService _dialogService;

    public TeamDialogService(IDialogService dialogService, IViewModelFactory viewModelFactory)
    {
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
    }

    public Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch)
    {
        using var vm = _viewModelFactory.RenameGitBranchViewModel(branch);
        // The branch is read from the view model before the using declaration disposes it.
        return ShowDialog(vm) == true ? vm.Branch : null;
    }

    public Optional<GitTag> ShowAddAnnotatedTagDialog(GitBranch branch)
    {
        Ensure.Any.IsNotNull(branch, nameof(branch));
        // The branch is null-checked here because its Tip is read; the other methods pass the
        // branch straight to the factory.
        using var vm = _viewModelFactory.AddAnnotatedGitTagViewModel(branch.Tip);
        return ShowDialog(vm) == true ? vm.Tag : null;
    }

    public Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch)
    {
        using var vm = _viewModelFactory.SetUpstreamBranchViewModel(branch);
        return ShowDialog(vm) == true ? vm.Branch : null;
    }

    public bool? ShowForcePushDialog(GitBranch branch)
    {
        using var vm = _viewModelFactory.ForcePushViewModel(branch);
        // The raw dialog result is returned: true, false or null.
        return ShowDialog(vm);
    }

    public Optional<GitProfile> ShowAddOrUpdateProfileDialog(GitProfile? profile = null)
    {
        using var vm = _viewModelFactory.AddOrUpdateGitProfileViewModel(profile);
        // This calls the dialog service directly rather than ShowDialog, which has the same
        // effect.
        return _dialogService.ShowDialog(vm) == true ? vm.Profile : null;
    }

    public void ShowHistoryDialog()
    {
        using var vm = _viewModelFactory.GitHistoryViewModel();
        // The dialog result is ignored.
        _dialogService.ShowDialog(vm);
    }

    public bool? ShowDialog(IDialogViewModel viewModel) => _dialogService.ShowDialog(viewModel);
}
