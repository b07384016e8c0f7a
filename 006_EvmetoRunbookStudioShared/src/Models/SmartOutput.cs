/*
 * Describes an output by id, display name, description and type name; ToString shows it as
 * DisplayName (Id).
 */
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class SmartOutput 
    {
        public string Id { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string TypeName { get; set; } = string.Empty;

        [JsonConstructor]
        public SmartOutput(string id, string displayName = null)
        {
            Id = id;
            DisplayName = displayName ?? id;
            // Only this constructor sets TypeName to System.String; the parameterless one leaves
            // it empty.
            TypeName = typeof(string).FullName;
        }

        public SmartOutput(SmartOutput other)
        {
            // Copies all four properties; other must not be null.
            Id = other.Id;
            DisplayName = other.DisplayName;
            Description = other.Description;
            TypeName = other.TypeName;
        }

        public SmartOutput()
        {
        }

        public override string ToString()
        {
            return DisplayName + " (" + Id + ")";
        }
    }
}
