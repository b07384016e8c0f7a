using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a .NET property
    /// </summary>
    [Serializable]
    public sealed class BasicPropertyInfo
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="propertyTypeName"></param>
        /// <exception cref="ArgumentNullException"><paramref name="name" /> is <c>null</c>.</exception>
        public BasicPropertyInfo(string name, string propertyTypeName)
        {
            // Both arguments are required; a null name or type name throws.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            PropertyTypeName = propertyTypeName ?? throw new ArgumentNullException(nameof(propertyTypeName));
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value></value>
        public string Name { get; set; }

        /// <summary>
        /// Type name of the property; it cannot be null when set through the constructor.
        /// </summary>
        public string PropertyTypeName { get; set; }
    }
}
