/*
 * A dialog view model that holds the git branch being renamed.
 */
using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IRenameGitBranchViewModel : IDialogViewModel, IDisposable
{
    GitBranch Branch { get; }
}
