using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Describes a filter value
    /// </summary>
    public sealed class FilterValue
    {
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public FilterValue(FilterValue other)
        {
            Id = other.Id;
            Operation = other.Operation;
            // Throws NullReferenceException when other or its DataSource is null.
            DataSource = other.DataSource.Copy();
        }

        /// <summary>
        /// The data source is stored as given, without a null check.
        /// </summary>
        public FilterValue(string id, Relations operation, IDataSource dataSource)
        {
            Id = id;
            Operation = operation;
            DataSource = dataSource;
        }

        /// <summary>
        /// A new filter compares for equality against an unset data source.
        /// </summary>
        [JsonConstructor]
        public FilterValue()
        {  
            Operation = Relations.EqualTo;
            DataSource = new NullDataSource();
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        public IDataSource DataSource { get; set; }

        /// <summary>
        /// Gets or sets the defined property name.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the relation operation.
        /// </summary>
        /// <value></value>
        public Relations Operation { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows as "Id operator source".
            return $"{Id} {Operation.GetFriendlyName()} {DataSource}";
        }
    }
}
