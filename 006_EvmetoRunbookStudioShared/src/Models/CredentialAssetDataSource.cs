using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a credential asset
    /// </summary>
    public sealed class CredentialAssetDataSource : IDataSource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public CredentialAssetDataSource(string credentialName)
        {
            // Unlike the certificate and connection sources, a null name is kept as null here.
            CredentialName = credentialName;
        }

        /// <summary>
        /// Throws NullReferenceException when other is null.
        /// </summary>
        public CredentialAssetDataSource(CredentialAssetDataSource other)
        {
            CredentialName = other.CredentialName;
        }

        /// <summary>
        /// Leaves CredentialName null; ToString then shows "Undefined (Credential)".
        /// </summary>
        public CredentialAssetDataSource()
        {
        }

        public string CredentialName { get; set; }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName => "System.Management.Automation.PSCredential";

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
            // A null or empty name gives "Undefined (Credential)".
            return !CredentialName.IsNullOrEmpty() ? CredentialName + " (Credential)"
                                                  : "Undefined (Credential)";
        }
    }
}
