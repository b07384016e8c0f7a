using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Names model types by full name and assembly name, and binds only types of this model, so a
    /// runbook file cannot make the reader create anything else.
    /// </summary>
    internal sealed class ModelSerializationBinder : ISerializationBinder
    {
        private static readonly Assembly ModelAssembly = typeof(GraphRunbook).Assembly;
        private static readonly string ModelAssemblyName = ModelAssembly.GetName().Name;

        public Type BindToType(string assemblyName, string typeName)
        {
            var type = assemblyName == ModelAssemblyName ? ModelAssembly.GetType(typeName) : null;
            if (type == null)
            {
                throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not part of the graph runbook model.");
            }

            return type;
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.GetName().Name;
            typeName = serializedType.FullName;
        }
    }
}
