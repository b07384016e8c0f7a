/*
 * Renames references inside a condition's graphical tree, either to an activity's output or to a
 * runbook parameter, and keeps the PowerShell text in step with the tree. Each public method
 * builds a visitor that holds the old and new names and hands it to UpdateDataSources.
 * UpdateDataSources walks a deep copy of the tree, while the visitor renames matching data sources
 * in place and reports whether anything changed. A new ConditionalExpression, with text
 * regenerated from the renamed copy, is built only when something changed, so the caller's
 * expression object is not modified.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Provides a facility for updating conditional expressions when dependents dependencies are renamed, for example.
/// </summary>
internal static class ConditionalExpressionHelper
{
    /// <summary>
    /// This visitor matches ActivityOutputDataSource operands by an ordinal, case-sensitive name
    /// comparison.
    /// </summary>
    private class ActivityNameUpdater : IGraphicalConditionVisitor<bool>
    {
        private readonly string _oldName;
        private readonly string _newName;

        public ActivityNameUpdater(string oldName, string newName)
        {
            // Null names become empty, so a null old name matches data sources whose activity name
            // is null or empty.
            _oldName = oldName ?? string.Empty;
            _newName = newName ?? string.Empty;
        }

        public bool Visit(GraphicalComparisonCondition condition)
        {
            // Both operands are updated before the results are combined, so a match on the left
            // does not stop the right operand from being renamed as well.
            var left = UpdateDataSource(condition.LeftOperand);
            var right = UpdateDataSource(condition.RightOperand);

            return left || right;
        }

        public bool Visit(GraphicalConditionGroup condition)
        {
            // Count, not Any: every condition must be visited so each one is renamed.
            return condition.Conditions.Count(x => x.Accept(this)) > 0;
        }

        private bool UpdateDataSource(IDataSource dataSource)
        {
            if (dataSource is not ActivityOutputDataSource activityOutput)
            {
                return false;
            }

            var activityName = activityOutput.ActivityName ?? string.Empty;
            if (!activityName.Equals(_oldName, StringComparison.Ordinal))
            {
                return false;
            }

            activityOutput.ActivityName = _newName;

            return true;
        }
    }

    /// <summary>
    /// This is the same walk as ActivityNameUpdater, but it handles RunbookParameterDataSource
    /// operands and rejects null names instead of defaulting them.
    /// </summary>
    private class RunbookInputUpdater : IGraphicalConditionVisitor<bool>
    {
        private readonly string _oldName;
        private readonly string _newName;

        public RunbookInputUpdater(string oldName, string newName)
        {
            _oldName = Ensure.String.IsNotNull(oldName, nameof(oldName));
            _newName = Ensure.String.IsNotNull(newName, nameof(newName));
        }

        public bool Visit(GraphicalComparisonCondition condition)
        {
            var left = UpdateDataSource(condition.LeftOperand);
            var right = UpdateDataSource(condition.RightOperand);

            return left || right;
        }

        public bool Visit(GraphicalConditionGroup condition)
        {
            // Count, not Any: every condition must be visited so each one is renamed.
            return condition.Conditions.Count(x => x.Accept(this)) > 0;
        }

        private bool UpdateDataSource(IDataSource dataSource)
        {
            if (dataSource is not RunbookParameterDataSource parameterData)
            {
                return false;
            }

            var parameterName = parameterData.ParameterName ?? string.Empty;
            if (!parameterName.Equals(_oldName, StringComparison.Ordinal))
            {
                return false;
            }

            parameterData.ParameterName = _newName;

            return true;
        }
    }

    public static ConditionalExpression UpdateActivityOutputDataSource(ConditionalExpression condition, string oldName, string newName)
    {
        Ensure.Any.IsNotNull(condition, nameof(condition));
        var visitor = new ActivityNameUpdater(oldName, newName);
        return UpdateDataSources(condition, visitor);
    }

    public static ConditionalExpression UpdateRunbookParameterDataSource(ConditionalExpression condition, string oldName, string newName)
    {
        Ensure.Any.IsNotNull(condition, nameof(condition));
        var visitor = new RunbookInputUpdater(oldName, newName);
        return UpdateDataSources(condition, visitor);
    }

    private static ConditionalExpression UpdateDataSources(ConditionalExpression condition, IGraphicalConditionVisitor<bool> visitor)
    {
        // If there's no graphical condition available, we can't use the visitor parameter to
        // update the condition. This could happen if the condition's been edited as text.
        if (condition.GraphicalCondition is null)
        {
            return condition;
        }

        // Working on a copy leaves the caller's graphical tree untouched when nothing matches.
        var newGraphicalCondition = condition.GraphicalCondition.DeepCopy();
        if (!newGraphicalCondition.Accept(visitor))
        {
            // When no rename happened, the original instance comes back unchanged.
            return condition;
        }

        // The text is rebuilt from the renamed tree so that Expression and GraphicalCondition
        // describe the same condition, and IsEnabled is carried over.
        var newTextCondition = PowerShellConditionGenerator.Generate(newGraphicalCondition);

        return new ConditionalExpression
        {
            IsEnabled = condition.IsEnabled,
            Expression = newTextCondition,
            GraphicalCondition = newGraphicalCondition,
        };
    }
}
