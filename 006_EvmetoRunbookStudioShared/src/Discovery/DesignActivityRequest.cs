/*
 * Request naming a module path, discovery class, activity, string configuration and changed
 * property.
 */
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Shared.Discovery
{
    public sealed class DesignActivityRequest
    {
        public string ModulePath { get; set; } = string.Empty;
        public string DiscoveryClassName { get; set; } = string.Empty;
        /// <summary>
        /// Left null by default, unlike the two properties above.
        /// </summary>
        public string ActivityName { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
        public string ChangedProperty { get; set; }
    }
}
