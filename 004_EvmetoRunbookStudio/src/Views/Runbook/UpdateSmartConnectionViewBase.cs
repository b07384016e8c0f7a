/*
 * Abstract window base typed to UpdateSmartConnectionViewModel, adding no members.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public abstract class UpdateSmartConnectionViewBase : ReactiveWindow<UpdateSmartConnectionViewModel>
{
}
