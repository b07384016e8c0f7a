/*
 * Restricts JSON output for Parameter to Id, DisplayName, IsRequired and TypeName, and leaves
 * properties declared on other types as the base resolver creates them.
 */
namespace Evmeto.RunbookStudio.Serialization;

using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Shared.Models;

public class GraphicalRunbookContractResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var jsonProperty = base.CreateProperty(member, memberSerialization);

        // The check compares the declaring type, so a property inherited from a base class of
        // Parameter is left unchanged.
        if (jsonProperty.DeclaringType == typeof(Parameter))
        {
            switch (jsonProperty.PropertyName)
            {
                case nameof(Parameter.Id):
                case nameof(Parameter.DisplayName):
                case nameof(Parameter.IsRequired):
                case nameof(Parameter.TypeName):
                    // The four listed properties are forced to be included even if attributes
                    // would otherwise exclude them.
                    jsonProperty.Ignored = false;
                    break;
                default:
                    jsonProperty.Ignored = true;
                    break;
            }
        }

        return jsonProperty;
    }
}
