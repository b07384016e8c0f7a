/*
 * WriteJson and ReadJson share the KnownTypes table. Writing takes a type name from it and formats
 * the value with Format; reading looks that name up again and hands the text to Parse. A type
 * added to the table must be handled by both Format and Parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Writes an object-typed value (a constant, a parameter's default value) as its type name and
    /// invariant text, {"Type": "System.TimeSpan", "Value": "00:00:05"}, so that it reads back as
    /// the same type. Strings, booleans, numbers, dates, time spans and guids keep their type; any
    /// other value is written as its string form.
    /// </summary>
    internal sealed class TypedValueConverter : JsonConverter
    {
        /// <summary>
        /// Keyed by full name, such as System.Int32. A type not in the table is written as
        /// System.String, and a name not in the table throws on reading.
        /// </summary>
        private static readonly Dictionary<string, Type> KnownTypes = new[]
        {
            typeof(string), typeof(bool), typeof(char), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort),
            typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
            typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid)
        }.ToDictionary(type => type.FullName);

        public override bool CanConvert(Type objectType) => objectType == typeof(object);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Null is written as a bare JSON null rather than a Type/Value object, and ReadJson
            // returns null for it.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // An enum value, for example, is labelled System.String with its name as text, so it
            // reads back as that string and not as the enum.
            var type = KnownTypes.ContainsKey(value.GetType().FullName) ? value.GetType() : typeof(string);
            writer.WriteStartObject();
            writer.WritePropertyName("Type");
            writer.WriteValue(type.FullName);
            writer.WritePropertyName("Value");
            writer.WriteValue(Format(value));
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // A missing Type or Value property reads as null; a missing Type throws below.
            var token = JObject.Load(reader);
            var typeName = (string)token["Type"];
            var text = (string)token["Value"];
            if (typeName == null || !KnownTypes.TryGetValue(typeName, out var type))
            {
                throw new JsonSerializationException($"Unsupported value type '{typeName}'.");
            }

            // Bad text becomes a JsonSerializationException, which RunbookSerializer.Read wraps in
            // RunbookSerializationException.
            try
            {
                return Parse(text, type);
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is ArgumentNullException)
            {
                throw new JsonSerializationException($"Invalid {typeName} value '{text}'.", exception);
            }
        }

        private static string Format(object value)
        {
            // Dates are matched before IFormattable, so they get the round-trip "o" pattern and
            // time spans get the "c" pattern, which Parse reads back exactly. Five seconds is
            // written "00:00:05", and 1.5 is written "1.5" under any current culture.
            return value switch
            {
                DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o", CultureInfo.InvariantCulture),
                TimeSpan timeSpan => timeSpan.ToString("c", CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
        }

        private static object Parse(string text, Type type)
        {
            // RoundtripKind keeps a date's kind, so a UTC value written with a trailing Z comes
            // back as UTC. Bool, char and numbers go through Convert.ChangeType with invariant
            // culture.
            if (type == typeof(string)) return text;
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan)) return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
            if (type == typeof(Guid)) return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
