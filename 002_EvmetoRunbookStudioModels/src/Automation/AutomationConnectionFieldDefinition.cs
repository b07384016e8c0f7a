namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// One field of a connection type, owned by it through ConnectionTypeId.
    /// </summary>
    public sealed class AutomationConnectionFieldDefinition
    {
        public AutomationConnectionFieldDefinition(string name)
        {
            Name = name;
        }

        public int ConnectionTypeId { get; set; }

        public int Id { get; set; }

        public bool IsEncrypted { get; set; }

        public bool IsOptional { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The .NET type name of the field's value, such as System.String.
        /// </summary>
        public string TypeName { get; set; } = string.Empty;

        /// <summary>
        /// A copy that is not tied to a connection type or a database row (Id and
        /// ConnectionTypeId stay 0).
        /// </summary>
        public AutomationConnectionFieldDefinition Copy() => new(Name)
        {
            IsEncrypted = IsEncrypted,
            IsOptional = IsOptional,
            TypeName = TypeName,
        };
    }
}
