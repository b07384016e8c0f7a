using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class GraphicalConditionExtensions
    {
        /// <summary>
        /// A group is returned as it is; a single comparison (or none) is put in a new And group,
        /// so further conditions can be combined under it.
        /// </summary>
        public static GraphicalConditionGroup MakeGroup(this IGraphicalCondition condition)
        {
            if (condition is GraphicalConditionGroup group)
            {
                return group;
            }

            var newGroup = new GraphicalConditionGroup(LogicalOperator.And);
            if (condition != null)
            {
                newGroup.Conditions.Add(condition);
            }

            return newGroup;
        }
    }
}
