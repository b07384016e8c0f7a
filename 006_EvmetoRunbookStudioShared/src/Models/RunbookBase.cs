using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Base implementation for runbooks
    /// </summary>
    public abstract class RunbookBase
    {
        protected RunbookBase(string id = null)
        {
            // Without an id a new GUID is used, in the "D" format with hyphens and no braces.
            Id = id ?? Guid.NewGuid().ToString("D");
            // Activity trace logging is off until set.
            LogActivityTrace = LogActivityTrace.None;
        }

        protected RunbookBase(RunbookBase other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The copy keeps the same Id, so original and copy are treated as the same runbook by
            // anything keyed on Id.
            Id = other.Id;
            Name = other.Name;
            Description = other.Description;
            LogProgress = other.LogProgress;
            LogVerbose = other.LogVerbose;
            LogActivityTrace = other.LogActivityTrace;
            RunbookType = other.RunbookType;
        }

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Description of the runbook
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// True if progress records should be generated
        /// </summary>
        public bool LogProgress { get; set; }

        /// <summary>
        /// True if verbose records should be generated
        /// </summary>
        public bool LogVerbose { get; set; }

        /// <summary>
        /// Controls logging of activity trace records
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LogActivityTrace LogActivityTrace { get; set; }

        /// <summary>
        /// Runbook name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Orchestrator runbook type
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AutomationRunbookType RunbookType { get; set; }

        /// <summary>
        /// Returns the runbook name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null until Name is set.
            return Name;
        }
    }
}
