using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents an input parameter on a runbook
    /// </summary>
    public sealed class RunbookParameter
    {
        /// <summary>
        /// New parameters are typed as string unless set otherwise.
        /// </summary>
        public string TypeName { get; set; } = typeof(string).FullName;

        /// <summary>
        /// Id is get-only, so JSON can only set it through this constructor; null gets a new GUID.
        /// </summary>
        [JsonConstructor]
        public RunbookParameter(string id = null)
        {
            Id = id ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Object to copy</param>
        public RunbookParameter(RunbookParameter other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The copy keeps the same Id, and DefaultValue is an object shared by reference, not
            // cloned.
            Id = other.Id;
            DefaultValue = other.DefaultValue;
            Description = other.Description;
            IsRequired = other.IsRequired;
            Name = other.Name;
            // Position is the ordering value, so a copy keeps its place among the other inputs.
            Position = other.Position;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// The default value for the parameter
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Parameter description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// True if the input is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Name for the parameter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Order value. When orchestrator inserts the parameter, lower AddedOrder values will be inserted before higher AddedOrder values.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Runbook activity
        /// </summary>
        [JsonIgnore]
        public IGraphicalRunbook Runbook { get; set; }

        /// <summary>
        /// Returns null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
