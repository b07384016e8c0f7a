using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Data source for runbook input on an activity in a loop
    /// </summary>
    public sealed class RetryDataDataSource : IDataSource
    {
        /// <summary>
        /// No validation: retryDataType and typeName are stored as given, and typeName may be null.
        /// </summary>
        public RetryDataDataSource(RetryDataType retryDataType, string typeName)
        {
            RetryDataType = retryDataType;
            TypeName = typeName;
        }

        /// <summary>
        /// Creates an empty data source
        /// </summary>
        [JsonConstructor]
        public RetryDataDataSource()
        {
            // A data source with no arguments reads the attempt count, typed as Int32.
            RetryDataType = RetryDataType.NumberOfAttempts;
            TypeName = typeof(int).FullName;
        }

        /// <summary>
        /// Creates a copy of the data source
        /// </summary>
        /// <param name="other">Object to copy</param>
        public RetryDataDataSource(RetryDataDataSource other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            RetryDataType = other.RetryDataType;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// How the data source will be used
        /// </summary>
        public RetryDataType RetryDataType { get; set; }

        /// <summary>
        /// Performs the Visitor pattern for IDataSource.
        /// </summary>
        /// <param name="visitor">The visitor</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            // Same double-dispatch shape as the other data sources; a null visitor fails here
            // instead of inside the call.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Performs the Visitor pattern for IDataSource, forwarding the call to
        /// IDataSourceVisitor(T).Visit.
        /// </summary>
        /// <typeparam name="T">The visitor method return type</typeparam>
        /// <param name="visitor">The visitor</param>
        /// <returns>Visitor result</returns>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        /// Fully qualified .Net type name corresponding to this object
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Returns a string containing a descriptive name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Any value not listed, including an undefined enum value, shows as "Not configured".
            switch (RetryDataType)
            {
                case RetryDataType.NumberOfAttempts:
                    return "Number of attempts (RetryData)";
                case RetryDataType.OutputCount:
                    return "Output count (RetryData)";
                case RetryDataType.TotalDuration:
                    return "Total duration (RetryData)";
                default:
                    return "Not configured (RetryData)";
            }
        }
    }
}
