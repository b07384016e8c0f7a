/*
 * Non-generic base that closes ReactiveWindow over the job schedule view model, for windows to
 * derive from.
 */
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public abstract class AddOrUpdateJobScheduleViewBase : ReactiveWindow<AddOrUpdateJobScheduleViewModel>
    {

    }
}
