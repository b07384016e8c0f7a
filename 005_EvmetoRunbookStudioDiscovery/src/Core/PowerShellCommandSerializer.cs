using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Serializer for PowerShell commands.
    /// </summary>
    public static class PowerShellCommandSerializer
    {
        /// <summary>
        /// PreserveReferencesHandling.Objects writes $id/$ref markers, so a shared object is stored
        /// once and comes back as one shared instance; reading that JSON needs the same setting.
        /// </summary>
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            Converters = new List<JsonConverter>() { new VersionConverter() }

        };

        /// <summary>
        /// Deserializes the string into an object.
        /// </summary>
        /// <param name="value">String in JSON format.</param>
        public static PowerShellCommand Deserialize(string value)
        {
            return JsonConvert.DeserializeObject<PowerShellCommand>(value, SerializerSettings);
        }

        /// <summary>
        /// Serializes the object into a string.
        /// </summary>
        /// <param name="value">An instance of <see cref="PowerShellCommand"/> type.</param>
        public static string Serialize(PowerShellCommand value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    }
}
