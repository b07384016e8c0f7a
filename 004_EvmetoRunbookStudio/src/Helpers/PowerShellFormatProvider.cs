/*
 * Renders .NET values as PowerShell literal source text. GetFormat hands out the provider's single
 * Formatter, and only when asked for ICustomFormatter. Format picks a rendering from the runtime
 * type of the value. When the value is a string and a non-empty format argument is given, the
 * format is read as a .NET type name and the string is first parsed as that type. Numbers are
 * written with the invariant culture, so the decimal separator is always '.'. Decimals get a D
 * suffix, and longs get an L suffix unless the hint names a narrower integer type.
 */
using System.Globalization;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Helpers;

public class PowerShellFormatProvider : IFormatProvider
{
    /// <summary>
    /// These literals are also used outside this class; for example, the condition generator uses
    /// NullString for null constants.
    /// </summary>
    public const string TrueString = @"$true";
    public const string FalseString = @"$false";
    public const string NullString = @"$null";

    /// <summary>
    /// The formatter holds no state, so one instance serves every call made through this provider.
    /// </summary>
    private readonly ICustomFormatter _formatter = new Formatter();

    public object GetFormat(Type? formatType)
    {
        // Any other requested type gets null. Callers that cast the result, such as the condition
        // generator, must ask for ICustomFormatter.
        if (formatType != typeof(ICustomFormatter))
        {
            return null;
        }

        return _formatter;
    }

    private class Formatter : ICustomFormatter
    {
        public string Format(string? format, object? arg, IFormatProvider? formatProvider)
        {
            // The first matching case wins, so the order of the cases decides which rendering a
            // value gets.
            switch (arg)
            {
                case null:
                    return NullString;
                case bool result:
                    return result ? TrueString : FalseString;
                // Both DateTime cases give the same round-trip "O" text. A Utc value ends in Z, a
                // Local value carries its offset, and an Unspecified value carries neither.
                case DateTime dateTime when dateTime.Kind == DateTimeKind.Utc:
                    return $@"'{dateTime:O}'";
                case DateTime dateTime:
                    return $@"'{dateTime:O}'";
                case DateTimeOffset dateTimeOffset:
                    return $@"'{dateTimeOffset:O}'";
                case decimal resultDecimal:
                    // D is PowerShell's decimal literal suffix. For example, 1.5m is written as
                    // 1.5D.
                    return string.Create(CultureInfo.InvariantCulture, $"{resultDecimal:G}D");
                case double resultDouble:
                    // The "R" round-trip format writes a double as text that parses back to the
                    // same value.
                    return string.Create(CultureInfo.InvariantCulture, $"{resultDouble:R}");
                case float resultFloat:
                    return string.Create(CultureInfo.InvariantCulture, $"{resultFloat:R}");
                case byte resultByte:
                    return $"{resultByte:G}";
                case sbyte resultSbyte:
                    return string.Create(CultureInfo.InvariantCulture, $"{resultSbyte:G}");
                case short resultShort:
                    return string.Create(CultureInfo.InvariantCulture, $"{resultShort:G}");
                case int resultInt:
                    return string.Create(CultureInfo.InvariantCulture, $"{resultInt:G}");                
                // A long whose type hint names a 16-bit or 32-bit type is written without a
                // suffix. For example, 42 with format "System.Int32" gives 42, while with no hint
                // it gives 42L.
                case long resultLong when @"System.UInt16".Equals(format, StringComparison.Ordinal):
                    return string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}");
                case long resultLong when @"System.Int16".Equals(format, StringComparison.Ordinal):
                    return string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}");
                case long resultLong when @"System.UInt32".Equals(format, StringComparison.Ordinal):
                    return string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}");
                case long resultLong when @"System.Int32".Equals(format, StringComparison.Ordinal):
                    return string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}");
                case long resultLong:
                    return string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}L");
                case ushort resultUshort:
                    return $"{resultUshort:G}";
                case uint resultUint:
                    return $"{resultUint:G}";
                case ulong resultUlong:
                    return $"{resultUlong:G}";
                case TimeSpan timeSpan:
                    // The "c" format is the constant TimeSpan format. For example, one day and two
                    // hours is written as '1.02:00:00'.
                    return $@"'{timeSpan:c}'";
                case char charValue:
                    return $@"'{charValue}'";

                // Note that string is last otherwise we end up passing the format into an object that ignores it
                case string result when !string.IsNullOrEmpty(format):
                    // For example, "true" with hint "System.Boolean" becomes $true, and "7" with
                    // hint "System.Int64" becomes 7L.
                    return FormatUsingHint(result, format);
                case string result:
                    // Without a hint, the string goes through ToSingleQuotedString. A null result
                    // from that becomes an empty string.
                    return result.ToSingleQuotedString() ?? "";
                default:
                    // Any other type falls back to ToString, and a null result becomes an empty
                    // string.
                    return arg.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Each hint selects a TryParse overload that uses the invariant culture. On success the
        /// value is re-emitted as a PowerShell literal. On failure the input comes back unchanged
        /// and unquoted, so "abc" with hint "System.Int32" returns abc. An unrecognised hint falls
        /// back to ToSingleQuotedString.
        /// </summary>
        private static string FormatUsingHint(string arg, string typeHint)
        {
            switch (typeHint)
            {
                case @"System.Boolean":
                    // bool.TryParse accepts True or False in any letter case, with surrounding
                    // whitespace. An input such as "yes" fails and is returned as it is.
                    return TryParse(arg, out bool resultBool) ? (resultBool ? TrueString : FalseString) : arg;

                case @"System.Single":
                    return TryParse(arg, out float resultFloat) ? string.Create(CultureInfo.InvariantCulture, $"{resultFloat:R}") : arg;

                case @"System.Double":
                    return TryParse(arg, out double resultDouble) ? string.Create(CultureInfo.InvariantCulture, $"{resultDouble:R}") : arg;

                case @"System.Decimal":
                    return TryParse(arg, out decimal resultDecimal) ? string.Create(CultureInfo.InvariantCulture, $"{resultDecimal:G}D") : arg;

                case @"System.Byte":
                    return TryParse(arg, out byte resultByte) ? $"{resultByte:G}" : arg;

                case @"System.SByte":
                    return TryParse(arg, out sbyte resultSbyte) ? string.Create(CultureInfo.InvariantCulture, $"{resultSbyte:G}") : arg;

                case @"System.Int16":
                    return TryParse(arg, out short resultShort) ? string.Create(CultureInfo.InvariantCulture, $"{resultShort:G}") : arg;

                case @"System.Int32":
                    return TryParse(arg, out int resultInt) ? string.Create(CultureInfo.InvariantCulture, $"{resultInt:G}") : arg;

                case @"System.Int64":
                    return TryParse(arg, out long resultLong) ? string.Create(CultureInfo.InvariantCulture, $"{resultLong:G}L") : arg;

                case @"System.UInt16":
                    return TryParse(arg, out ushort resultUshort) ? $"{resultUshort:G}" : arg;

                case @"System.UInt32":
                    return TryParse(arg, out uint resultUint) ? $"{resultUint:G}" : arg;

                case @"System.UInt64":
                    return TryParse(arg, out ulong resultUlong) ? $"{resultUlong:G}" : arg;

                default:
                    return arg.ToSingleQuotedString();
            }
        }

        /// <summary>
        /// The overload is chosen by the type of the out parameter. Floating-point types accept
        /// NumberStyles.Float, which allows a decimal point, an exponent and a sign. Integer types
        /// accept only NumberStyles.Integer, so "1.0" fails for System.Int32.
        /// </summary>
        private static bool TryParse(string value, out bool result) => bool.TryParse(value, out result);

        private static bool TryParse(string value, out float result) =>
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out double result) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out decimal result) =>
            decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out byte result) =>
            byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out sbyte result) =>
            sbyte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out ushort result) =>
            ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out uint result) =>
            uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out ulong result) =>
            ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out short result) =>
            short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out int result) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        private static bool TryParse(string value, out long result) =>
            long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
    }
}
