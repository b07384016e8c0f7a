using System;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines a constant value which is null
    /// </summary>
    public class NullConstantValueDataSource : IDataSource
    {
        /// <summary>
        /// Visits the current <see cref="NullConstantValueDataSource"/>
        /// </summary>
        public void Accept(IDataSourceVisitor visitor)
        {
            // The visitor is checked for null here, so a null visitor fails with an argument error
            // rather than failing inside the dispatch.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Visits the current <see cref="NullConstantValueDataSource"/>
        /// </summary>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // Dispatches to the visitor's overload for this type, so visitors can tell an explicit
            // null constant apart from an unset source.
            return visitor.Visit(this);
        }

        /// <summary>
        /// The type name of the parameter
        /// </summary>
        public string TypeName => string.Empty;

        /// <summary>
        /// Human-readable form of this <see cref="NullConstantValueDataSource"/>
        /// </summary>
        public override string ToString() => "(Null)";
    }
}
