using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a parameter passed to a child runbook in an <see cref="InvokeRunbookActivity"/> activity.
    /// Parameters are passed by property name.
    /// </summary>
    public sealed class Parameter
    {
        /// <summary>
        /// Never null after construction: the Values getter recreates it and the setter stores a
        /// copy, so callers may always add to Values.
        /// </summary>
        private List<SmartOption> _values = new List<SmartOption>();

        /// <summary>
        /// Properties for true parameters
        /// </summary>

        /// <summary>
        /// The value for the parameter. This is mutually exclusive with <see cref="DataSource"/>.
        /// When building an Orchestrator/Azure Automation runbook, these are the true parameters.
        /// Otherwise, they are column filters.
        /// </summary>
        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// Optional description, such as from command help content
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Display name for the property or parameter; for command parameters, defaults to the value of Id.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Formatted string to filter file extensions shown in file browsers
        /// </summary>
        public string FileFilter { get; set; } = string.Empty;
        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Fully qualified type name for the parameter or property value.
        /// </summary>
        public string TypeName { get; set; } = string.Empty;

        /// <summary>
        /// Constructs a command parameter with the specified <paramref name="id"/>, and optional display name.
        /// </summary>
        /// <param name="id">Command parameter name. Property names cannot be null or empty.</param>
        /// <param name="displayName">Descriptive name to show for the parameter in the UI. Defaults to <paramref name="id"/>.</param>
        [JsonConstructor]
        public Parameter(string id, string displayName = null)
        {
            // Id is the key the parameter is matched on, so an empty or null id is rejected before
            // any state is set.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(id));
            }

            Id = id;
            // A null display name falls back to the id, so ToString and the UI always have a
            // label.
            DisplayName = displayName ?? id;
            // New parameters are typed as string until a caller sets another type.
            TypeName = typeof(string).FullName;
            BrowserType = BrowserType.None;
        }

        /// <summary>
        /// Constructs a copy of the provided <see cref="Parameter"/> object.
        /// Note, this does not copy the <see cref="Parameter.Tag"/> value, as that varies depending on the context in which the <see cref="Parameter"/> is used.
        /// </summary>
        /// <param name="other"></param>
        public Parameter(Parameter other)
            : this(other?.Id, other?.DisplayName)
        {
            // The chained constructor has already run with other?.Id; a null source reaches it as
            // a null id and fails there with ArgumentException, so this check only guards later
            // edits to the chain.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Tag is deliberately not copied, because its meaning depends on where the copy is
            // used.
            AllowEmptyString = other.AllowEmptyString;
            AllowNull = other.AllowNull;
            BrowserType = other.BrowserType;
            DefaultValue = other.DefaultValue;
            Description = other.Description;
            FileFilter = other.FileFilter;
            IsCascading = other.IsCascading;
            IsDynamic = other.IsDynamic;
            IsRequired = other.IsRequired;
            IsPassword = other.IsPassword;
            TypeName = other.TypeName;
            // Each option is copied, so edits to the copy's Values never reach the source
            // parameter.
            Values = other.Values.Select(x => new SmartOption(x)).ToList();
        }

        /// <summary>
        /// Parameterless constructor bypasses the id check, so Id may stay empty and DisplayName is
        /// not defaulted.
        /// </summary>
        public Parameter()
        {

        }

        /// <summary>
        /// True if the parameter allows empty strings
        /// </summary>
        public bool AllowEmptyString { get; set; }

        /// <summary>
        /// True if the parameter allows null
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// Browser type to use for the parameter
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// Indicates that the parameter should be loaded after its parent parameter has been switched
        /// </summary>
        public bool IsCascading { get; set; } = false;

        /// <summary>
        /// True if the <see cref="Values"/> property should be dynamically populated at runtime. 
        /// </summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Indicates the parameter is a password or other secret
        /// </summary>
        public bool IsPassword { get; set; }

        /// <summary>
        /// True if the command parameter is required; otherwise, false.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Used by the UI to indicate how to store the value for the command parameter. This is for UI use only
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Possible values. Command parameters may also have other values dynamically populated at runtime.
        /// </summary>
        public List<SmartOption> Values
        {
            get
            {
                // Lazily recreates the list if the backing field was nulled, so readers never see
                // null.
                return _values ?? (_values = new List<SmartOption>());
            }
            set
            {
                // Stores a fresh list rather than the caller's instance; a null value throws here.
                _values = value.ToList();
            }
        }

        /// <summary>
        /// A string representation
        /// </summary>
        /// <returns>A string representing the property</returns>
        public override string ToString()
        {
            return DisplayName + " (" + Id + ")";
        }
    }
}
