using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <summary>
    /// Json.NET in extension form, and the JSON text in which Azure Automation keeps variable and
    /// parameter values.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Null settings use Json.NET's defaults.
        /// </summary>
        public static string SerializeObject(this object value, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Empty text, like "null", gives the type's default.
        /// </summary>
        public static T DeserializeObject<T>(this string json, JsonSerializerSettings settings = null)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        /// The value as JSON text, e.g. 42 gives "42" and "abc" gives "\"abc\"".
        /// </summary>
        public static string ToJsonValue(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Reads a JSON value back into a plain object: a whole number that fits into an int comes
        /// back as int, a larger one as long; text that looks like a date comes back as DateTime.
        /// Null or empty text gives null.
        /// </summary>
        public static object FromJsonString(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            var value = JsonConvert.DeserializeObject(json);

            if (value is long number && number >= int.MinValue && number <= int.MaxValue)
            {
                return (int)number;
            }

            return value;
        }
    }
}
