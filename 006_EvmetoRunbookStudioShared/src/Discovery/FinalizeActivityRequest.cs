/*
 * Request combining a module path and discovery class with a SmartActivity definition, a splat
 * flag and a string configuration map. Every property starts null or false.
 */
using System.Collections.Generic;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Shared.Discovery
{
    public sealed class FinalizeActivityRequest
    {
        public string ModulePath { get; set; }
        public string DiscoveryClassName { get; set; }
        public SmartActivity ActivityDefinition { get; set; }
        public bool IsSplatEnabled { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
    }
}
