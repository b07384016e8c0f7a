namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A saved connection for a smart module's activities: a value per field of its connection
    /// type, keyed by field name, for one tenant.
    /// </summary>
    public sealed class SmartConnection
    {
        public SmartConnection()
        {
        }

        /// <summary>
        /// Copies every value except Id, so the copy is saved as a new connection. Values is
        /// copied into a new dictionary.
        /// </summary>
        public SmartConnection(SmartConnection other)
        {
            ArgumentNullException.ThrowIfNull(other);

            ConnectionType = other.ConnectionType;
            CreationTime = other.CreationTime;
            Description = other.Description;
            LastModifiedTime = other.LastModifiedTime;
            Module = other.Module;
            Name = other.Name;
            TenantId = other.TenantId;
            TenantName = other.TenantName;
            Values = new Dictionary<string, string>(other.Values);
        }

        /// <summary>
        /// The connection type's name, as in SmartConnectionType.ConnectionTypeName.
        /// </summary>
        public string ConnectionType { get; set; } = string.Empty;

        public DateTimeOffset CreationTime { get; set; }

        public string Description { get; set; } = string.Empty;

        public int Id { get; set; }

        public DateTimeOffset LastModifiedTime { get; set; }

        /// <summary>
        /// The name of the smart module that defines the connection type.
        /// </summary>
        public string Module { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The tenant's directory id; null when the connection is tied to no tenant.
        /// </summary>
        public Guid? TenantId { get; set; }

        public string TenantName { get; set; } = string.Empty;

        public Dictionary<string, string> Values { get; set; } = [];

        public override string ToString() => Name;

        /// <summary>
        /// Field names with a fixed meaning in connection types.
        /// </summary>
        public static class AutomationAttributeNames
        {
            /// <summary>
            /// The field that carries the smart module's licence key.
            /// </summary>
            public const string LicenseKeyFieldName = "LicenseKey";
        }
    }
}
