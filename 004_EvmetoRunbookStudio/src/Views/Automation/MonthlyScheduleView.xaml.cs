/*
 * Declares a non-generic base for the monthly schedule user control.
 */
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

public abstract class MonthlyScheduleViewBase : ReactiveUserControl<MonthlyScheduleViewModel>;
