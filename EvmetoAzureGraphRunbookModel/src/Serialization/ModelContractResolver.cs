using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Lets the reader set properties whose setter is private, such as an activity's name and
    /// entity id or an invocation's activity type, so that they come back as written.
    /// </summary>
    internal sealed class ModelContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (!property.Writable && member is PropertyInfo propertyInfo && propertyInfo.GetSetMethod(true) != null)
            {
                property.Writable = true;
            }

            return property;
        }
    }
}
