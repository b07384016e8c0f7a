/*
 * Tests which condition operators can apply to a value of a given .NET type, and filters a list of
 * operators down to those. GetSupportedTypes checks its arguments and then applies IsTypeSupported
 * to each operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Extensions to <see cref="ConditionOperator"/>
    /// </summary>
    public static class ConditionOperatorEx
    {
        /// <summary>
        /// Gets all Data Types the condition operator is supported for
        /// </summary>
        /// <param name="items"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static IEnumerable<ConditionOperator> GetSupportedTypes(this IEnumerable<ConditionOperator> items, Type dataType)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (dataType == null)
            {
                throw new ArgumentNullException(nameof(dataType));
            }

            // Despite its name this returns operators, not types. The argument checks above throw
            // at once, but the filtering runs only when the result is enumerated.
            return items.Where(x => IsTypeSupported(x, dataType));
        }

        public static bool IsTypeSupported(this ConditionOperator conditionOperator, Type dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException(nameof(dataType));
            }

            switch (conditionOperator)
            {
                // Equality and inequality are offered for every non-null type.
                case ConditionOperator.EqualTo:
                case ConditionOperator.NotEqualTo:
                    return true;

                case ConditionOperator.Like:
                case ConditionOperator.NotLike:
                case ConditionOperator.Match:
                case ConditionOperator.NotMatch:
                    // Pattern operators need exactly the string type. For typeof(int), Like gives
                    // false while EqualTo gives true.
                    return typeof(string) == dataType;

                case ConditionOperator.GreaterThan:
                case ConditionOperator.LessThan:
                case ConditionOperator.GreaterThanOrEqual:
                case ConditionOperator.LessThanOrEqual:
                    return dataType.IsRelationOperatorsSupported();

                default:
                    // Any operator value not listed above, such as an integer cast to the enum, is
                    // reported as unsupported.
                    return false;
            }
        }
    }
}
