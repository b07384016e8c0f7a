using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Shared.Models;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// Lists installed modules, each at its highest version, plus the hard-coded module.
    /// </summary>
    public class GetModulesCommand : DiscoveryCommand
    {
        protected override string DoRun()
        {
            return PowerShellModuleSerializer.Serialize(ListModules());
        }

        /// <summary>
        /// Gets a mapping for all the PowerShell modules installed in the system
        /// </summary>
        private static IEnumerable<PowerShellModule> ListAvailableModules(PowerShell powerShell)
        {
            // Invoke consumes the pipeline; the same PowerShell instance must not have earlier
            // commands added.
            var modules = powerShell.AddCommand("Get-Module")
                .AddParameter("ListAvailable")
                .Invoke<PSModuleInfo>();

            // Groups the result by name, since there can be multiple versions of a module
            foreach (var moduleGroup in modules.GroupBy(x => x.Name))
            {
                // Version orders numerically, so 1.10 sorts above 1.9.
                var latestModule = moduleGroup.OrderByDescending(x => x.Version).First();
                if (latestModule.Name == "Microsoft.PowerShell.Core")
                {
                    // This module is not useful to develop Runbooks
                    continue;
                }
                // The caller must enumerate this iterator before disposing the PowerShell
                // instance.
                yield return latestModule.ToPowerShellModule();
            }
        }

        /// <summary>
        /// Gets all available PowerShell modules
        /// </summary>
        private IEnumerable<PowerShellModule> ListModules()
        {
            // The hard-coded module comes first, and its command list must match the names handled
            // in GetAssetManagementCommand.
            var modules = new List<PowerShellModule>
            {
                // The Runbook Studio doesn't support enumerating commands from the Orchestrator.AssetManagement.Cmdlets module since it's a binary module without a script module.
                // since it's a Binary module, we cannot import it out of process with an InitialSessionState - hardcode the  known commands in that module
                new PowerShellModule("Orchestrator.AssetManagement.Cmdlets")
                {
                    // Fixed metadata, because this module is not read from disk.
                    CompanyName = "Microsoft Corporation",
                    Commands = new List<string>
                    { 
                        "Get-AutomationCertificate",
                        "Get-AutomationPSCredential",
                        "Get-AutomationConnection",
                        "Get-AutomationVariable",
                        "Set-AutomationVariable",
                        "Start-AutomationRunbook",
                        "Wait-AutomationJob"
                    }
                }
            };

            using (PowerShell powerShell = PowerShell.Create())
            {
                var availableModules = ListAvailableModules(powerShell);
                // AddRange enumerates the lazy iterator here, while the PowerShell instance is
                // still alive.
                modules.AddRange(availableModules);
            }

            return modules;
        }
    }
}
