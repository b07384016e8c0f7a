/*
 * Abstract base that fixes the ReactiveUserControl view model type to
 * AdvancedGitAuthenticationViewModel.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public abstract class AdvancedGitAuthenticationViewBase : ReactiveUserControl<AdvancedGitAuthenticationViewModel>
{
}
