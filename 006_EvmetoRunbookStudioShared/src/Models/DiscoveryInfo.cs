using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Describes how the activities of a module are discovered
    /// </summary>
    public sealed class DiscoveryInfo
    {
        /// <summary>
        /// Never null; created empty on first read.
        /// </summary>
        private List<string> _commandActivities;

        /// <summary>
        /// Gets or sets the command activities.
        /// </summary>
        public List<string> CommandActivities
        {
            get => _commandActivities ?? (_commandActivities = new List<string>());
            set => _commandActivities = value;
        }

        /// <summary>
        /// Assembly, path and class used to discover the module's activities.
        /// </summary>
        public string DiscoveryAssembly { get; set; }

        public string DiscoveryAssemblyPath { get; set; }

        public string DiscoveryClass { get; set; }

        /// <summary>
        /// Null when the module has no ID.
        /// </summary>
        public Guid? ModuleId { get; set; }

        public string ModuleName { get; set; }

        public string SchemaVersion { get; set; }
    }
}
