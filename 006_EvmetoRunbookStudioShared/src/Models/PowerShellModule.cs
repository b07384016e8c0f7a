using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Describes a PowerShell module
    /// </summary>
    public sealed class PowerShellModule
    {
        /// <summary>
        /// Created on first read; the setter keeps the caller's list instance, and a null value
        /// resets to empty on next read.
        /// </summary>
        private List<string> _commands;

        /// <summary>
        /// Constructs a <see cref="PowerShellModule"/> object with the specified name
        /// </summary>
        /// <param name="name">PowerShell module name</param>
        public PowerShellModule(string name)
        {
            // Only the name is set here; all other properties stay null or default until assigned.
            Name = name;
        }

        /// <summary>
        /// Commands defined in the module
        /// </summary>
        public List<string> Commands
        {
            get
            {
                return _commands ?? (_commands = new List<string>());
            }
            set
            {
                _commands = value;
            }
        }

        /// <summary>
        /// Module publisher
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// PowerShell module discovery type; this is fixed at Console because everything is for the console.
        /// </summary>
        public DiscoveryInfo DiscoveryType { get; set; }

        /// <summary>
        /// PowerShell module name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File path where the module was discovered
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Module version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// A string representation of the <see cref="PowerShellModule"/>
        /// </summary>
        /// <returns><see cref="Name"/></returns>
        public override string ToString()
        {
            // Returns null when Name was never set.
            return Name;
        }
    }
}
