/*
 * Closes ReactiveUserControl over the comparison operand view model as a non-generic abstract
 * base.
 */
namespace Evmeto.RunbookStudio.Views.Runbook
{
    using Evmeto.RunbookStudio.ViewModels.Runbook;
    using ReactiveUI;

    public abstract class ComparisonConditionOperandViewBase : ReactiveUserControl<ComparisonConditionOperandViewModel>
    { }

}
