/*
 * A condition made of an operator and two data-source operands, all read-only through this
 * interface.
 */
#nullable enable

using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IComparisonConditionViewModel : IConditionViewModel
{
    ConditionOperator ConditionOperator { get; }

    IDataSourceViewModel LeftOperand { get; }

    IDataSourceViewModel RightOperand { get; }
}
