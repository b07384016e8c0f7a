using System.Collections.Generic;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Serializer for PowerShell modules.
    /// </summary>
    public static class PowerShellModuleSerializer
    {
        /// <summary>
        /// Same reference handling as the command serializer, so JSON with $id/$ref markers from
        /// either one reads back with shared objects kept.
        /// </summary>
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        };

        /// <summary>
        /// Deserializes the string into an object.
        /// </summary>
        /// <param name="value">String in JSON format.</param>
        public static PowerShellModule DeserializeObject(string value)
        {
            return JsonConvert.DeserializeObject<PowerShellModule>(value, SerializerSettings);
        }

        /// <summary>
        /// Deserializes the string into an object.
        /// </summary>
        /// <param name="value">String in JSON format.</param>
        public static IEnumerable<PowerShellModule> DeserializeObjects(string value)
        {
            // An input of the JSON literal null returns null rather than an empty sequence.
            return JsonConvert.DeserializeObject<IEnumerable<PowerShellModule>>(value, SerializerSettings);
        }

        /// <summary>
        /// Serializes the object into a string.
        /// </summary>
        /// <param name="values">Collection of <see cref="IEnumerable{PowerShellModule}"/> type.</param>
        public static string Serialize(IEnumerable<PowerShellModule> values)
        {
            return JsonConvert.SerializeObject(values, SerializerSettings);
        }

        /// <summary>
        /// Serializes the object into a string.
        /// </summary>
        /// <param name="value">An instance of <see cref="PowerShellModule"/> type.</param>
        public static string Serialize(PowerShellModule value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    }
}
