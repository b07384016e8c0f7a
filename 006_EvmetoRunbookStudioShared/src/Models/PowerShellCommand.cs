using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a PowerShell command
    /// </summary>
    [Serializable]
    public sealed class PowerShellCommand
    {
        /// <summary>
        /// Both lists are created on first read, so the getters never return null.
        /// </summary>
        private List<ParameterSet> _parameterSets;
        private List<string> _outputTypes;

        /// <summary>
        /// Command name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The PowerShell module in which the command is defined
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// The PowerShell module in which the command is defined
        /// </summary>
        public string ModuleId { get; set; }

        /// <summary>
        /// Disk path to the module
        /// </summary>
        public string ModulePath { get; set; }

        /// <summary>
        /// Command version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Set of parameters for the command, in the form of parameter set names and values
        /// </summary>
        public List<ParameterSet> ParameterSets
        {
            get
            {
                return _parameterSets ?? (_parameterSets = new List<ParameterSet>());
            }
            set
            {
                // The setter keeps a copy of the parameter sets, while OutputTypes keeps the
                // caller's list instance.
                _parameterSets = value.ToList();
            }
        }

        /// <summary>
        /// Fully qualified names of the possible output types this command returns.
        /// Note that even the ability to define types varies by the tool.
        /// </summary>
        public List<string> OutputTypes
        {
            get
            {
                return _outputTypes ?? (_outputTypes = new List<string>());
            }
            set
            {
                _outputTypes = value;
            }
        }

        /// <summary>
        /// The default parameter set for the command
        /// </summary>
        /// <returns></returns>
        public ParameterSet GetDefaultParameterSet()
        {
            // Use a copy to prevent enumeration exceptions
            var parameterSetCopy = ParameterSets.ToList();

            // Prefers a set flagged IsDefault, else the first set; with no parameter sets First
            // throws InvalidOperationException.
            return parameterSetCopy.FirstOrDefault(x => x.IsDefault) ?? parameterSetCopy.First();
        }

        public override string ToString() => Name;
    }
}
