#nullable enable
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Builds condition view models and the editors for their operands.
/// </summary>
public interface IGraphicalConditionViewModelFactory
{
    /// <summary>
    /// Creates a view model for the specified condition model. The chosen type of view model is
    /// based on the type of condition model: condition groups will be represented by an <see cref="IConditionGroupViewModel"/>,
    /// comparisons will be represented by an <see cref="IComparisonConditionViewModel"/>
    /// </summary>
    IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel container, IGraphicalCondition condition);

    /// <summary>
    /// The left and right operands of the same comparison get separate data source view models, one
    /// from each of these methods.
    /// </summary>
    IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition);

    IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition);
}
