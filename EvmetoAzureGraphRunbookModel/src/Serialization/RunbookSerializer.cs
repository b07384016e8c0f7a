using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Writes a graph runbook to the graph runbook file format and reads it back: a container
    /// object whose RunbookDefinition holds the runbook itself as JSON text. Activities, value
    /// descriptors and activity types carry their model type name, so they come back as the same
    /// kinds; only types of this model are accepted when reading. Text that cannot be read throws
    /// <see cref="RunbookSerializationException"/>.
    /// </summary>
    public static class RunbookSerializer
    {
        private static readonly JsonSerializerSettings ContainerSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.Indented
        };

        private static readonly JsonSerializerSettings DefinitionSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ModelSerializationBinder(),
            ContractResolver = new ModelContractResolver(),
            // Constants carry their own type; strings that look like dates must stay strings.
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter() }
        };

        public static string Serialize(GraphRunbook runbook, RunbookType runbookType)
        {
            var container = new RunbookContainer
            {
                RunbookDefinition = JsonConvert.SerializeObject(runbook, DefinitionSettings),
                RunbookType = runbookType
            };

            return JsonConvert.SerializeObject(container, ContainerSettings);
        }

        public static RunbookContainer DeserializeRunbookContainer(string content)
        {
            return Read<RunbookContainer>(content, ContainerSettings, "graph runbook container");
        }

        /// <summary>
        /// Reads a runbook definition, the RunbookDefinition text of a container.
        /// </summary>
        public static GraphRunbook Deserialize(string runbookDefinition)
        {
            return Read<GraphRunbook>(runbookDefinition, DefinitionSettings, "graph runbook definition");
        }

        /// <summary>
        /// Empty, null or unreadable text throws <see cref="RunbookSerializationException"/>.
        /// </summary>
        private static T Read<T>(string content, JsonSerializerSettings settings, string what)
            where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(content ?? string.Empty, settings)
                       ?? throw new RunbookSerializationException($"The {what} is empty.");
            }
            catch (JsonException exception)
            {
                throw new RunbookSerializationException($"Failed to read the {what}: {exception.Message}", exception);
            }
        }
    }
}
