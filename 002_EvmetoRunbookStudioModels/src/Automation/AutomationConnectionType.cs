/*
 * A connection type asset, with the field definitions that its connections fill in by field name.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class AutomationConnectionType : AutomationEntity
    {
        public AutomationConnectionType(string name)
            : base(name)
        {
        }

        public List<AutomationConnectionFieldDefinition> FieldDefinitions { get; } = [];

        public bool IsGlobal { get; set; }
    }
}
