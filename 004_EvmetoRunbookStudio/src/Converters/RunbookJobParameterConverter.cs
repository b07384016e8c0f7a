/*
 * ReactiveUI converter that turns runbook job parameter values from their JSON text form into
 * plain strings. It handles either a single string or a whole string dictionary, and each value
 * goes through the string overload of TryConvert. The output is a string or a new
 * Dictionary<string, string>.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class RunbookJobParameterConverter : BindingTypeConverter<object, object>
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// A string is tried first, then a string dictionary. Any other input, null included, fails
        /// with a null result.
        /// </summary>
        public override bool TryConvert(object from, object conversionHint, [NotNullWhen(true)] out object result)
        {
            if(from is string fromString &&
                TryConvert(fromString, out var serialisedResult))
            {
                result = serialisedResult;
                return true;
            }
            
            if(from is IDictionary<string, string> fromDictionary &&
                TryConvert(fromDictionary, out var deserialisedResult))
            {
                result = deserialisedResult;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Builds a new dictionary, so the input is never changed.
        /// </summary>
        private static bool TryConvert(IDictionary<string, string> from, [NotNullWhen(true)] out object result)
        {
            result = null;
            var newDictionary = new Dictionary<string, string>();
            foreach (var kvp in from)
            {
                // If any one value fails, the whole dictionary fails, and no partly converted
                // result is returned.
                if(!TryConvert(kvp.Value, out var value) ||
                   value == null)
                {
                    return false;
                }

                // The indexer writes each entry with its original key, so the result has the same
                // keys as the input.
                newDictionary[kvp.Key] =  value;
            }

            result = newDictionary;
            return true;
        }


        /// <summary>
        /// FromJsonString parses the text. Its result type decides the output string.
        /// </summary>
        private static bool TryConvert(string from, out string result)
        {
            var value = from.FromJsonString();
            switch (value)
            {
                // JSON null becomes an empty string, so it does not become the text "null".
                case null:
                    result = String.Empty;
                    break;
                case DateTime dateValue:
                    // "O" is the round-trip ISO 8601 format. It keeps the full precision and the
                    // kind of the date and time.
                    result = dateValue.ToString("O");
                    break;
                default:
                    // Every other parsed value uses its own ToString.
                    result = value.ToString();
                    break;
            }

            return true;
        }
    }
}
