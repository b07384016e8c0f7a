namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The connection type a smart module defines, read from the module's connection manifest
    /// (JSON).
    /// </summary>
    public sealed class SmartConnectionType
    {
        public List<SmartConnectionFieldDefinition> ConnectionFields { get; set; } = [];

        public string ConnectionTypeName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the smart module that defines the type.
        /// </summary>
        public string IntegrationModuleName { get; set; } = string.Empty;
    }
}
