using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines a data source which has not been set
    /// </summary>
    public sealed class NullDataSource : IDataSource
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        public static readonly NullDataSource Instance = new NullDataSource();

        /// <summary>
        /// The type name of the parameter
        /// </summary>
        public string TypeName => string.Empty;

        /// <summary>
        /// Visits the current <see cref="NullDataSource"/>
        /// </summary>
        public void Accept(IDataSourceVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Visits the current <see cref="NullDataSource"/>
        /// </summary>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        /// Human-readable form of this <see cref="NullDataSource"/> instance
        /// </summary>
        public override string ToString() => "Not configured";
    }
}
