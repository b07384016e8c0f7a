using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines a draft runbook parameter in an Azure Automation runbook
    /// </summary>
    public class RunbookDraftParameterDefinition
    {
        /// <summary>
        /// The name is not validated and may be null or empty.
        /// </summary>
        public RunbookDraftParameterDefinition(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Runbook to copy</param>
        public RunbookDraftParameterDefinition(RunbookDraftParameterDefinition other)
            : this(other?.Name)
        {
            // A null source has already passed null to the chained constructor; this check raises
            // the error.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Id is not copied, so the copy has Id 0 until it is assigned.
            DefaultValue = other.DefaultValue;
            IsRequired = other.IsRequired;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Surrogate, unique identifier for a graphical runbook parameter
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Parameter name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// No default; stays null unless set or copied.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// True if the input is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Default value for the parameter
        /// </summary>
        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// Returns null when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
