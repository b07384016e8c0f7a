using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines an output for an activity or runbook
    /// </summary>
    public sealed class RunbookOutput
    {
        /// <summary>
        /// Used by JSON; a missing id gets a new GUID, and Id cannot change after construction.
        /// </summary>
        [JsonConstructor]
        public RunbookOutput(string id = null)
        {
            Id = id ?? Guid.NewGuid().ToString();
            // TypeName starts empty, so ToString never returns null for a new output.
            TypeName = string.Empty;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Output to copy</param>
        public RunbookOutput(RunbookOutput other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Runbook is not copied, since it is marked JsonIgnore and set by the owning runbook.
            Id = other.Id;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Fully qualified .Net type name for the return value type
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Runbook activity
        /// </summary>
        [JsonIgnore]
        public IGraphicalRunbook Runbook { get; set; }

        /// <summary>
        /// Writes a friendly string representation of the output type
        /// </summary>
        /// <returns><see cref="TypeName"/></returns>
        public override string ToString()
        {
            // Returns the type name, not the Id.
            return TypeName;
        }
    }
}
