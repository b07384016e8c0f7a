/*
 * Comparison operators, each carrying a System.ComponentModel Description with a readable phrase
 * such as "is greater than". Declaration order fixes the numbers, so EqualTo is 0.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum ConditionOperator
    {
        [Description("is equal to")]
        EqualTo,
        [Description("is not equal to")]
        NotEqualTo,
        [Description("is greater than")]
        GreaterThan,
        [Description("is less than")]
        LessThan,
        [Description("is greater than or equal to")]
        GreaterThanOrEqual,
        [Description("is less than or equal to")]
        LessThanOrEqual,
        [Description("is like")]
        Like,
        [Description("is not like")]
        NotLike,
        [Description("matches")]
        Match,
        [Description("does not match")]
        NotMatch,
    }
}
