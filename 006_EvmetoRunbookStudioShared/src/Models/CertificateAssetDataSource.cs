using System;
using System.Security.Cryptography.X509Certificates;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a certificate asset
    /// </summary>
    public sealed class CertificateAssetDataSource : IDataSource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public CertificateAssetDataSource(string certificateName)
        {
            // A null name becomes an empty string.
            CertificateName = certificateName ?? string.Empty;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public CertificateAssetDataSource(CertificateAssetDataSource other)
        {
            // Throws NullReferenceException when other is null.
            CertificateName = other.CertificateName;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CertificateAssetDataSource()
        {
            CertificateName = string.Empty;
        }

        /// <summary>
        /// Name of the certificate asset; the value is typed as X509Certificate.
        /// </summary>
        public string CertificateName { get; set; }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName => typeof(X509Certificate).FullName;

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
            // A null or empty name gives "Undefined (Certificate)".
            return !CertificateName.IsNullOrEmpty() ? CertificateName + " (Certificate)"
                                                   : "Undefined (Certificate)";
        }
    }
}
