/*
 * Combines child conditions under a single logical operator. Because the children are
 * IGraphicalCondition, a group can hold comparisons and further groups, forming a tree. DeepCopy
 * walks that tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Describes a group of <see cref="GraphicalComparisonCondition">graphical conditions</see> combined using logical operations such as <see cref="LogicalOperator.And"/>
    /// </summary>
    public sealed class GraphicalConditionGroup : IGraphicalCondition
    {
        private List<IGraphicalCondition> _conditions;

        public GraphicalConditionGroup(LogicalOperator logicalOperator, IEnumerable<IGraphicalCondition> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            LogicalOperator = logicalOperator;
            // ToList takes a snapshot, so later changes to the passed sequence do not reach the
            // group.
            _conditions = items.ToList();
        }

        [JsonConstructor]
        public GraphicalConditionGroup()
        {
            LogicalOperator = LogicalOperator.And;
        }

        public GraphicalConditionGroup(LogicalOperator logicalOperator)
        {
            LogicalOperator = logicalOperator;
        }

        /// <summary>
        /// Reads never return null: a null or unset list is replaced by a new empty one on first
        /// read.
        /// </summary>
        public List<IGraphicalCondition> Conditions
        {
            get => _conditions ?? (_conditions = new List<IGraphicalCondition>());
            set => _conditions = value;
        }

        public LogicalOperator LogicalOperator { get; set; }

        public T Accept<T>(IGraphicalConditionVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        public IGraphicalCondition DeepCopy()
        {
            // Each child copies itself, so nested groups are copied to any depth. The
            // constructor's ToList runs the Select at once.
            return new GraphicalConditionGroup(LogicalOperator, Conditions.Select(x => x.DeepCopy()));
        }
    }
}
