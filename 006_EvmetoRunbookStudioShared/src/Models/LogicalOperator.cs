/*
 * Two logical operators, And (0) and Or, each labelled through Description.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum LogicalOperator
    {
        [Description("And")]
        And,
        [Description("Or")]
        Or
    }
}
