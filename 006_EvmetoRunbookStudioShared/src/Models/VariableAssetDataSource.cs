/*
 * A data source that names a variable asset by VariableName, with an optional TypeName. Its Accept
 * methods pass it to the visitor's overload for this type, which is how generic visitors, such as
 * the copy in DataSourceExtensions, reach its copy constructor.
 */
using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Data source representing a variable asset
    /// </summary>
    public sealed class VariableAssetDataSource : IDataSource
    {
        public VariableAssetDataSource(string variableName)
        {
            // Rejects null but accepts an empty name; TypeName stays null unless it is set.
            VariableName = variableName
                           ?? throw new ArgumentNullException(nameof(variableName));
        }

        public string VariableName { get; set; }

        public string TypeName { get; set; }

        [JsonConstructor]
        public VariableAssetDataSource()
        {
            // The deserialization constructor starts with an empty name, which ToString shows as
            // Undefined (Variable).
            VariableName = string.Empty;
        }

        public VariableAssetDataSource(VariableAssetDataSource other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            VariableName = other.VariableName;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Accept IDataSourceVisitor
        /// </summary>
        public void Accept(IDataSourceVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException(nameof(visitor));

            visitor.Visit(this);
        }

        /// <summary>
        /// Accept IDataSourceVisitor with return value
        /// </summary>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException(nameof(visitor));

            return visitor.Visit(this);
        }

        public override string ToString()
        {
            // Example: VariableName "Path" gives "Path (Variable)".
            return VariableName.IsNullOrEmpty() ? "Undefined (Variable)" : $"{VariableName} (Variable)";
        }
    }
}
