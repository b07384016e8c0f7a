using System;
using System.Collections;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a connection asset
    /// </summary>
    public sealed class ConnectionAssetDataSource : IDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionAssetDataSource"/> class.
        /// </summary>
        /// <param name="connectionName"></param>
        [JsonConstructor]
        public ConnectionAssetDataSource(string connectionName = null)
        {
            // A null name becomes an empty string, so ToString shows "Undefined (Connection)".
            ConnectionName = connectionName ?? string.Empty;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        /// <exception cref="ArgumentNullException"><paramref name="other" /> is <c>null</c>.</exception>
        public ConnectionAssetDataSource(ConnectionAssetDataSource other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            ConnectionName = other.ConnectionName;
        }

        /// <summary>
        /// Name of the connection asset. The value is typed as a Hashtable whatever name is set.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName => typeof(Hashtable).FullName;

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public void Accept(IDataSourceVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // A null or empty name gives "Undefined (Connection)".
            return !ConnectionName.IsNullOrEmpty() ? ConnectionName + " (Connection)"
                       : "Undefined (Connection)";
        }
    }
}
