/*
 * Dialogs for Git tags, profiles, branches and history; most return a DynamicData Optional, which
 * carries a value or none, while force push returns a nullable bool.
 */
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Interfaces.Services
{
    public interface ITeamDialogService
    {
        Optional<GitTag> ShowAddAnnotatedTagDialog(GitBranch branch);
        Optional<GitProfile> ShowAddOrUpdateProfileDialog(GitProfile? profile = null);
        bool? ShowForcePushDialog(GitBranch branch);
        void ShowHistoryDialog();
        Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch);
        Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch);
    }
}
