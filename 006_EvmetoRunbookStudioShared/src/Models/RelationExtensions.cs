/*
 * Maps filter value types to the comparison relations a filter may offer, picks a default relation
 * from a set of flags, and turns a single relation into display text or an arity test.
 * SelectFilterRelations builds a flag set from a Type, and GetDefault reduces such a set to one
 * member. GetFriendlyName and IsUnary then work on that single member. None of the methods keep
 * any state.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public static class RelationExtensions
    {
        /// <summary>
        /// Determines the default comparison type between the specified input types, and the default <see cref="Relations"/> value.
        /// </summary>
        /// <param name="relations">Collection of valid relations</param>
        /// <returns>First valid comparison type in the set</returns>
        public static Relations GetDefault(this Relations relations)
        {
            // Enum.GetValues returns members ordered by their underlying numeric value, so the
            // first member sharing any bit with relations is the lowest-valued one in the set; a
            // composite member whose bits overlap would also match.
            foreach (Relations value in Enum.GetValues(typeof(Relations)))
            {
                if ((value & relations) != 0)
                {
                    return value;
                }
            }

            // Reached when relations shares no bit with any member, for example a value of zero.
            return Relations.EqualTo;
        }

        private static bool IsNumericFilterType(Type type)
        {
            // TimeSpan reports TypeCode.Object, so it needs its own check to get the ordering
            // relations.
            if (type == typeof(TimeSpan))
            {
                return true;
            }

            // Enum types report their underlying integer code here, so they count as numeric;
            // Nullable types report Object and a null type reports Empty, so both fall through to
            // false.
            TypeCode typeCode = Type.GetTypeCode(type);

            switch (typeCode)
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                // DateTime is grouped with the numeric types so that dates also get the less-than
                // and greater-than relations.
                case TypeCode.DateTime:
                    return true;
            }

            return false;
        }

        private static bool IsStringFilterType(Type type)
        {
            return type == typeof(string);
        }

        /// <summary>
        /// Gets the valid filter comparison types for a value of the specified type
        /// </summary>
        /// <param name="type">Filter value type</param>
        /// <returns>Valid relations</returns>
        public static Relations SelectFilterRelations(this Type type)
        {
            // The numeric test runs first; both tests can never hold at once, since string reports
            // TypeCode.String.
            if (IsNumericFilterType(type))
            {
                return
                    Relations.EqualTo
                    | Relations.NotEqualTo
                    | Relations.LessThan
                    | Relations.LessThanOrEqualTo
                    | Relations.GreaterThan
                    | Relations.GreaterThanOrEqualTo;
            }
            else if (IsStringFilterType(type))
            {
                return
                    Relations.EqualTo
                    | Relations.NotEqualTo
                    | Relations.Matches
                    | Relations.DoesNotMatch
                    | Relations.StartsWith
                    | Relations.EndsWith
                    | Relations.Contains
                    | Relations.DoesNotContain;
            }

            // Any other type, including bool, char, Object, nullable types and a null type, gets
            // only the two equality tests.
            return Relations.EqualTo | Relations.NotEqualTo;
        }

        /// <summary>
        /// Gets the human-readable name for the specified <see cref="Relations"/> value.
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Human readable string</returns>
        public static string GetFriendlyName(this Relations value)
        {
            // Only exact single values match a case; any value that no case names reaches the
            // default text, so call this on one relation at a time.
            switch (value)
            {
                case Relations.After:
                    return "After";
                case Relations.Before:
                    return "Before";
                case Relations.Contains:
                    return "Contains";
                case Relations.DoesNotContain:
                    return "Does not contain";
                case Relations.DoesNotMatch:
                    return "Does not match";
                case Relations.EndsWith:
                    return "Ends with";
                case Relations.EqualTo:
                    return "Equal to";
                case Relations.GreaterThan:
                    return "Greater than";
                case Relations.GreaterThanOrEqualTo:
                    return "Greater than or equal to";
                case Relations.LessThan:
                    return "Less than";
                case Relations.LessThanOrEqualTo:
                    return "Less than or equal to";
                case Relations.Matches:
                    return "Matches";
                case Relations.NotEqualTo:
                    return "Does not equal";
                case Relations.StartsWith:
                    return "Starts with";
                case Relations.Like:
                    return "Is like";
                case Relations.NotLike:
                    return "Is not like";
                case Relations.IsEmpty:
                    return "Is empty";
                case Relations.IsNotEmpty:
                    return "Is not empty";
                case Relations.IsNull:
                    return "Is null";
                case Relations.IsNotNull:
                    return "Is not null";
                case Relations.IsOneOf:
                    return "Is one of";
                case Relations.IsNotOneOf:
                    return "Is not one of";
                default:
                    return "Uknown";
            };
        }

        /// <summary>
        /// Indicates if the relationship is unary (i.e. has only one argument)
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns></returns>
        public static bool IsUnary(this Relations value)
        {
            // The four relations listed test the filtered value alone and take no comparison
            // operand; every other value returns false.
            switch (value)
            {
                case Relations.IsEmpty:
                case Relations.IsNotEmpty:
                case Relations.IsNull:
                case Relations.IsNotNull:
                    return true;
                default:
                    return false;
            }
        }
    }
}
