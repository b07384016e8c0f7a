using System;
using System.ComponentModel;
using System.Globalization;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts the value to the type (or to the type inside a Nullable) with the invariant
        /// culture, e.g. the text "42" to int 42. Null stays null. A value that does not convert
        /// gives null, or throws when throwOnError is true.
        /// </summary>
        public static object ChangeTypeTo(this object value, Type type, bool throwOnError = false)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            var targetType = Nullable.GetUnderlyingType(type) ?? type;

            try
            {
                var converter = TypeDescriptor.GetConverter(targetType);
                if (converter.CanConvertFrom(value.GetType()))
                {
                    return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                }

                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
        }

        /// <summary>
        /// True when ChangeTypeTo would convert the value without error. Null converts only to a
        /// reference type or a Nullable.
        /// </summary>
        public static bool CanChangeTypeTo(this object value, Type type)
        {
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }

            try
            {
                value.ChangeTypeTo(type, throwOnError: true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The value's runtime type, or typeof(object) for null, so a following member lookup
        /// finds nothing instead of throwing.
        /// </summary>
        public static Type GetTypeSafe(this object value)
        {
            return value == null ? typeof(object) : value.GetType();
        }
    }
}
