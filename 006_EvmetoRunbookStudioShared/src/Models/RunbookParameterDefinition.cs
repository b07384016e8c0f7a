using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines an Orchestrator runbook parameter
    /// </summary>
    public class RunbookParameterDefinition
    {
        /// <summary>
        /// The name is not validated and may be null.
        /// </summary>
        public RunbookParameterDefinition(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Runbook to copy</param>
        public RunbookParameterDefinition(RunbookParameterDefinition other)
            : this(other?.Name)
        {
            // The chained constructor has already run with other?.Name; this check raises the
            // error for a null source.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Id is not copied, so the copy has Id 0 until assigned.
            DefaultValue = other.DefaultValue;
            IsRequired = other.IsRequired;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Parameterless constructor starts with an empty name rather than null.
        /// </summary>
        public RunbookParameterDefinition()
        {
            Name = string.Empty;
        }

        /// <summary>
        /// Surrogate, unique identifier for a graphical runbook parameter
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// True if the input is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Parameter name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// No default; stays null unless set.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Default value for the parameter
        /// </summary>
        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// Returns the name, empty for a parameterless instance.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
