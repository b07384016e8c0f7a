/*
 * Reads base64-encoded JSON runbook definitions with the same serializer settings as
 * RunbookDefinitionSerializer12. It returns the graphical runbook as deserialized, without
 * replacing data-source ids with names. Scripted runbooks use only the model binder and automatic
 * type-name handling.
 */
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class RunbookDefinitionSerializer13 : IRunbookDefinitionDeserializer
    {
        public IGraphicalRunbook DeserializeGraphicalRunbook(string text)
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = new List<JsonConverter>()
                {
                    new GraphicalRunbookConverter(),
                    new PositionConverter()
                },
                FloatParseHandling = FloatParseHandling.Decimal,
                SerializationBinder = new RunbookStudioModelBinder(),
            };
            // ActivityName and ParameterName values in data sources are kept exactly as read from
            // the JSON.
            return JsonConvert.DeserializeObject<GraphicalRunbook>(text.FromBase64String(), jsonSerializerSettings);
        }

        public IScriptedRunbook DeserializeScriptedRunbook(string content)
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new RunbookStudioModelBinder(),
            };
            return JsonConvert.DeserializeObject<ScriptedRunbook>(content.FromBase64String(), jsonSerializerSettings);
        }
    }
}
