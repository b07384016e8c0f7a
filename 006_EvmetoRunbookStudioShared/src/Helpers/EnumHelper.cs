/*
 * Reads enum members through reflection, preferring the text of a DescriptionAttribute over the
 * member name, both for display and for parsing. The description lookups walk the enum's fields
 * and fall back to name-based Enum parsing when no description matches, so either a description or
 * a member name is accepted. The generic and Type-based overloads differ in how they treat empty
 * input and letter case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Shared.Helpers
{
    public static class EnumHelper
    {
        public static IEnumerable<string> GetEnumDescriptions<T>()
        {
            return GetEnumDescriptions(typeof(T));
        }

        /// <summary>
        /// This is an iterator, so the null and enum checks run only when enumeration starts, not
        /// when the method is called.
        /// </summary>
        public static IEnumerable<string> GetEnumDescriptions(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (!type.IsEnum)
                throw new ArgumentException("Type is not an enum");

            // The public static fields of an enum type are its members; the instance field that
            // holds the value is left out.
            var fields = type.GetFields(System.Reflection.BindingFlags.Public | 
                                        System.Reflection.BindingFlags.Static);
            foreach (var field in fields)
            {

                var descriptionAttribute = field.GetAttribute<DescriptionAttribute>();
                yield return descriptionAttribute == null
                    ? field.Name
                    : descriptionAttribute.Description;
            }
        }

        public static bool IsDefined<T>(int value)
        {
            // T must be an enum whose underlying type is int; otherwise the array cast throws.
            var values = (int[])Enum.GetValues(typeof(T));
            return values.Contains(value);
        }

        public static bool TryParse(string text, Type enumType, out object result)
        {
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric text and comma-separated
                // names. A null text or type raises ArgumentNullException, which the
                // ArgumentException handler catches, so the method returns false.
                result = Enum.Parse(enumType, text);
                return true;
            }
            catch (OverflowException)
            {
                result = null;
                return false;
            }
            catch (ArgumentException)
            {
                result = null;
                return false;
            }
        }

        public static bool TryParseDescription<T>(string value, out T result) where T : struct
        {
            return TryParseDescription(value, false, out result);
        }

        public static bool TryParseDescription<T>(string value, bool ignoreCase, out T result) where T : struct
        {
            var enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("Type is not an enum");

            if (value.IsNullOrEmpty())
                throw new ArgumentException("Value is null or empty.");

            // GetFields without flags also returns the instance value field, which has no
            // description and so never matches. The first field whose description matches wins.
            foreach (var field in enumType.GetFields())
            {
                var descriptionAttribute = field.GetAttribute<DescriptionAttribute>();
                if (descriptionAttribute != null
                    && string.Compare(descriptionAttribute.Description, value, ignoreCase, CultureInfo.InvariantCulture) == 0)
                {
                   var fieldResult = field.GetValue(null);
                    if (fieldResult == null)
                    {
                        result = default(T);
                        return false;
                    }

                    result = (T)fieldResult;
                    return true;
                }
            }

            // No description matched, so the text is tried as a member name or number, honoring
            // ignoreCase.
            return Enum.TryParse(value, ignoreCase, out result);
        }

        public static bool TryParseDescription(string value, Type enumType, out object result)
        {
            if (enumType == null)
                throw new ArgumentNullException(nameof(enumType));

            if (!enumType.IsEnum)
                throw new ArgumentException("Type is not an enum");

            // Unlike the generic overload, empty input returns false instead of throwing.
            // Descriptions below always match ignoring case, while the name fallback stays
            // case-sensitive.
            if (value.IsNullOrEmpty())
            {
                result = null;
                return false;
            }

            foreach (var field in enumType.GetFields())
            {
                var descriptionAttribute = field.GetAttribute<DescriptionAttribute>();
                if (descriptionAttribute != null
                    && string.Equals(descriptionAttribute.Description, value, StringComparison.OrdinalIgnoreCase))
                {
                    result = field.GetValue(null);
                    return true;
                }
            }

            return TryParse(value, enumType, out result);
        }

        public static string GetDescription(this Enum value)
        {
            // For a flags combination or an undefined number, ToString gives text such as "A, B"
            // or "5" that names no field, so GetField returns null and that text is returned.
            var fieldInfo = value.GetType().GetField(value.ToString());

            var descriptionAttribute = fieldInfo?.GetAttribute<DescriptionAttribute>();

            return descriptionAttribute?.Description ?? value.ToString();
        }

        public static string GetEnumDescription(Enum value)
        {
            var fieldInfo = value.GetType().GetField(value.ToString());

            var descriptionAttribute = fieldInfo?.GetAttribute<DescriptionAttribute>();

            return descriptionAttribute?.Description ?? value.ToString();
        }
    }
}
