using System.Collections.Generic;
using Evmeto.Azure.GraphRunbook.Model.Serialization;
using Newtonsoft.Json;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// A parameter of a runbook or of a command's parameter set.
    /// </summary>
    public sealed class Parameter
    {
        public Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        [JsonConverter(typeof(TypedValueConverter))]
        public object DefaultValue { get; set; }

        public string Description { get; set; }

        public bool Optional { get; set; }

        public string TypeName { get; set; }
    }

    /// <summary>
    /// A named set of parameters of a command, with the type the command outputs for it.
    /// </summary>
    public sealed class ParameterSet
    {
        public string Name { get; set; }

        public string OutputTypeName { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }
}
