using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a .NET type
    /// </summary>
    [Serializable]
    public sealed class BasicTypeInfo
    {
        private List<BasicPropertyInfo> _properties;

        /// <summary>
        /// Gets or sets the name of the assembly qualified.
        /// </summary>
        /// <value>The name of the assembly qualified.</value>
        public string AssemblyQualifiedName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the full typename.
        /// </summary>
        /// <value>The full typename.</value>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this type is a generic type.
        /// </summary>
        public bool IsGenericType { get; set; }

        /// <summary>
        /// Gets or sets the typename.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public List<BasicPropertyInfo> Properties
        {
            // Never returns null: the list is created on first read, and setting null only defers
            // that.
            get => _properties ?? (_properties = new List<BasicPropertyInfo>());
            set => _properties = value;
        }
    }
}
