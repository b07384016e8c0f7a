using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Data source referencing a runbook input
    /// </summary>
    public sealed class RunbookParameterDataSource : IDataSource
    {
        /// <summary>
        /// A named source requires a non-empty input name; an empty source is only made by the
        /// parameterless constructor.
        /// </summary>
        public RunbookParameterDataSource(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterName));
            }

            // TypeName is left null by this constructor.
            ParameterName = parameterName;
        }

        /// <summary>
        /// Creates an empty data source
        /// </summary>
        [JsonConstructor]
        public RunbookParameterDataSource()
        {
            // Used by JSON; starts with an empty name, which ToString shows as undefined.
            ParameterName = string.Empty;
        }

        /// <summary>
        /// Creates a copy of the data source
        /// </summary>
        /// <param name="other">Object to copy</param>
        public RunbookParameterDataSource(RunbookParameterDataSource other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Both fields are strings, so plain assignment gives an independent copy.
            ParameterName = other.ParameterName;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Runbook input parameter name
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Fully qualified .Net type name corresponding to this object
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Performs the Visitor pattern for IDataSource.
        /// </summary>
        /// <param name="visitor">The visitor</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            // A null visitor throws ArgumentNullException here rather than a
            // NullReferenceException in the call.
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
        /// Returns a string containing a descriptive name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Covers both a null and an empty name, e.g. "" gives "Undefined (Runbook input)",
            // while "Path" gives "Path (Runbook input)".
            if (!ParameterName.IsNullOrEmpty())
            {
                return $"{ParameterName} (Runbook input)";
            }

            return "Undefined (Runbook input)";
        }
    }
}
