using System;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// Determines if the type is numeric.
        /// </summary>
        /// <remarks>
        /// Why not Type.IsPrimitive? Because it doesn't cover decimal.
        /// Why not TypeCode.Object? Because it doesn't cover some non-primitive structs.
        /// </remarks>
        public static bool IsNumericType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // An enum yields the type code of its underlying integer type, so enums count as
            // numeric.
            switch (Type.GetTypeCode(type))
            {
                // ints
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                // floats
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
