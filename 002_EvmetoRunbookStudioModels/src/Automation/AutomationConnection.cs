namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A connection asset: a value for each field of its connection type, keyed by field name.
    /// </summary>
    public sealed class AutomationConnection : AutomationEntity
    {
        public AutomationConnection(string name)
            : base(name)
        {
        }

        public AutomationConnectionType? ConnectionType { get; set; }

        public int? ConnectionTypeId { get; set; }

        public string ConnectionTypeName { get; set; } = string.Empty;

        public Dictionary<string, string> FieldValues { get; set; } = [];
    }
}
