/*
 * Represents one leaf comparison in a graphical condition: a left data source, an operator and a
 * right data source. Visitors reach it through Accept, and ConditionalExpression's copy
 * constructor uses DeepCopy to get a separate copy.
 */
using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines a graphical comparison condition
    /// </summary>
    public sealed class GraphicalComparisonCondition : IGraphicalCondition
    {
        /// <summary>
        /// Deserialization starts from NullDataSource.Instance on both sides and EqualTo, so the
        /// operands are non-null before Json.NET assigns the properties.
        /// </summary>
        [JsonConstructor]
        public GraphicalComparisonCondition() :
            this(NullDataSource.Instance,
                ConditionOperator.EqualTo,
                NullDataSource.Instance)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="left"></param>
        /// <param name="operator"></param>
        /// <param name="right"></param>
        public GraphicalComparisonCondition(IDataSource left, ConditionOperator @operator, IDataSource right)
        {
            // Only the constructor rejects null operands; the property setters do not check.
            LeftOperand = left ?? throw new ArgumentNullException(nameof(left));
            RightOperand = right ?? throw new ArgumentNullException(nameof(right));
            Operator = @operator;
        }

        public IDataSource LeftOperand { get; set; }

        public ConditionOperator Operator { get; set; }

        public IDataSource RightOperand { get; set; }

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
            return new GraphicalComparisonCondition(LeftOperand.Copy(), Operator, RightOperand.Copy());
        }

        public override string ToString()
        {
            // Uses each operand's ToString and the operator's enum name, for example "A (Activity
            // output) EqualTo 5 (Constant value)".
            return $"{LeftOperand} {Operator} {RightOperand}";
        }
    }
}
