/*
 * Holds a graphical runbook as four append-only lists. Json.NET reads and writes them through the
 * private fields, since OptIn serializes only the marked members. Callers see the lists as
 * IEnumerable and grow the runbook only through the Add methods, which accept duplicates and nulls
 * without checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// A graphical runbook: its input parameters, output types, activities and the links
    /// between them, each kept in the order added.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GraphRunbook
    {
        /// <summary>
        /// The JSON names are set explicitly, so renaming a field does not change the stored
        /// format.
        /// </summary>
        [JsonProperty("Parameters")]
        private readonly List<Parameter> _parameters = new List<Parameter>();

        [JsonProperty("OutputTypes")]
        private readonly List<string> _outputTypes = new List<string>();

        [JsonProperty("Activities")]
        private readonly List<Activity> _activities = new List<Activity>();

        [JsonProperty("Links")]
        private readonly List<Link> _links = new List<Link>();

        public IEnumerable<Parameter> Parameters => _parameters;

        public IEnumerable<string> OutputTypes => _outputTypes;

        public IEnumerable<Activity> Activities => _activities;

        public IEnumerable<Link> Links => _links;

        public void AddParameter(Parameter parameter)
        {
            _parameters.Add(parameter);
        }

        public void AddOutputType(string typeName)
        {
            _outputTypes.Add(typeName);
        }

        public void AddActivity(Activity activity)
        {
            _activities.Add(activity);
        }

        public void AddLink(Link link)
        {
            _links.Add(link);
        }
    }
}
