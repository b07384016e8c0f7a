using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// One field of a smart connection type, as the module's manifest declares it.
    /// </summary>
    public sealed class SmartConnectionFieldDefinition
    {
        /// <summary>
        /// Whether the field's value is picked with a file or folder browser.
        /// </summary>
        public BrowserType BrowserType { get; set; }

        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// The file dialog's filter, such as "Certificates (*.pfx)|*.pfx".
        /// </summary>
        public string FileFilter { get; set; } = string.Empty;

        public bool IsEncrypted { get; set; }

        public bool IsOptional { get; set; }

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The .NET type name of the field's value, such as System.String.
        /// </summary>
        public string TypeName { get; set; } = string.Empty;

        /// <summary>
        /// The values to choose from; empty when any value is allowed.
        /// </summary>
        public List<string> Values { get; set; } = [];
    }
}
