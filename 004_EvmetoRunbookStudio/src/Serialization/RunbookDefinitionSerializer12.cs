/*
 * Reads base64-encoded JSON runbook definitions into studio models, using RunbookStudioModelBinder
 * with TypeNameHandling.Auto to resolve embedded type names. Graphical runbooks also go through
 * the graphical runbook and position converters, reading floating values as decimal.
 * FixDataSourceReferences then replaces the ids stored in data-source references with the matching
 * activity and parameter names. Scripted runbooks use only the binder and automatic type-name
 * handling.
 */
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class RunbookDefinitionSerializer12 : IRunbookDefinitionDeserializer
    {
        public IGraphicalRunbook DeserializeGraphicalRunbook(string text)
        {
            // FloatParseHandling.Decimal makes non-integer JSON numbers deserialize as decimal
            // rather than double.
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



            var runbook = JsonConvert.DeserializeObject<GraphicalRunbook>(text.FromBase64String(), jsonSerializerSettings);

            // Rewrites data-source references in place on the deserialized runbook before it is
            // returned.
            FixDataSourceReferences(runbook);

            return runbook;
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

        /// <summary>
        /// Both lookups are keyed by Id, so duplicate activity or parameter ids make ToDictionary
        /// throw, and a reference to an id that is not in the runbook throws KeyNotFoundException.
        /// Example: an ActivityOutputDataSource whose ActivityName holds an activity's Id has it
        /// replaced by that activity's Name. Only ParameterizedActivity instances are scanned.
        /// </summary>
        private static void FixDataSourceReferences(IGraphicalRunbook runbook)
        {
            var activityLookup = runbook.Activities.ToDictionary(x => x.Id, x => x);
            var parameterLookup = runbook.Parameters.ToDictionary(x => x.Id, x => x);
            foreach (var activity in runbook.Activities.OfType<ParameterizedActivity>())
            {
                foreach (var dataSource in activity.Parameters.Values)
                {
                    if (dataSource is ActivityOutputDataSource activityDataSource)
                    {
                        var dataSourceActivity = activityLookup[activityDataSource.ActivityName];
                        activityDataSource.ActivityName = dataSourceActivity.Name;
                    }

                    if (dataSource is RunbookParameterDataSource parameterDataSource)
                    {
                        var dataSourceParameter = parameterLookup[parameterDataSource.ParameterName];
                        parameterDataSource.ParameterName = dataSourceParameter.Name;
                    }
                }
            }
        }
    }
}
