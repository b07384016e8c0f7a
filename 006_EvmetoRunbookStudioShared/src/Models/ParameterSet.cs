using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Set of parameters for a PowerShell command. In PowerShell, command parameters 
    /// may be defined in different parameter sets, e.g. <see href="Get-ChildItem"/>.
    /// New-CommandRunbook uses parameter sets to handle conditional logic that allows some parameters
    /// to be default value, pipeline input, a filter, etc.
    /// </summary>
    public sealed class ParameterSet
    {
        private List<Parameter> _parameters;

        /// <summary>
        /// Used by JSON deserialization; Name is get-only, so it can only be set through this
        /// constructor.
        /// </summary>
        [JsonConstructor]
        public ParameterSet(string name)
        {
            Name = name;
            // OutputTypeName starts empty rather than null.
            OutputTypeName = string.Empty;
        }

        public ParameterSet(ParameterSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // IsDefault is not copied, so a copied set is never marked as the default.
            Name = other.Name;
            OutputTypeName = other.OutputTypeName;
            // Each parameter is cloned through its copy constructor, so the two sets share no
            // Parameter objects.
            Parameters.AddRange(other.Parameters.Select(x => new Parameter(x)));
            Syntax = other.Syntax;
        }

        /// <summary>
        /// True if this is a default parameter set
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Parameter set name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Fully qualified .Net type name for the return value type
        /// </summary>
        public string OutputTypeName { get; set; }

        /// <summary>
        /// Parameters for the command
        /// </summary>
        public List<Parameter> Parameters
        {
            get
            {
                return _parameters ?? (_parameters = new List<Parameter>());
            }
            set
            {
                // Stores a copy of the incoming sequence; a null value throws.
                _parameters = value.ToList();
            }
        }

        /// <summary>
        /// Command syntax
        /// </summary>
        public string Syntax { get; set; }
    }
}
