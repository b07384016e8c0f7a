/*
 * Resolves a PowerShell command, given by module and command name, into a PowerShellCommand model
 * and returns it serialized. DoRun calls GetCommand, which first looks in the shared
 * DiscoveryCache under a module-dot-command key. On a miss, it either picks a hard-coded model for
 * the Orchestrator.AssetManagement.Cmdlets module or runs Get-Command in a new PowerShell session
 * and converts the first match. Any non-null result is stored in the cache, so later runs sharing
 * that cache skip the lookup. Before serializing, AssignDefaultParameterSet makes sure a parameter
 * set is marked default, and a missing command becomes an exception that the base Run turns into
 * an error response.
 */
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// This command will get all the information related to a PowerShell command with its parameters,
    /// parameter sets and types
    /// </summary>
    public class GetCommandCommand : DiscoveryCommand
    {
        /// <summary>
        /// GetCommand both reads and fills this cache's Commands map, so resolved commands carry
        /// over between runs that are given the same cache.
        /// </summary>
        private readonly DiscoveryCache _cache;

        public GetCommandCommand(DiscoveryCache cache)
        {
            // A null cache is rejected at construction rather than failing later inside
            // GetCommand.
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// The name of the command to be obtained
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// The module where the command is located
        /// </summary>
        public string ModuleName { get; set; }

        protected override string DoRun()
        {
            PowerShellCommand command = GetCommand();
            
            // Null covers an unknown asset-management name, no Get-Command match, or a failed
            // lookup with no error record, and all of these give the same not-found message.
            if (command == null)
            {
                throw new InvalidOperationException($"The command {CommandName} was not found.");
            }

            // Runs before serialization, so the output has a default set whenever the command has
            // at least one parameter set.
            AssignDefaultParameterSet(command);
            return PowerShellCommandSerializer.Serialize(command);
        }

        /// <summary>
        /// Sets a default parameter set of one cannot be found
        /// </summary>
        private static void AssignDefaultParameterSet(PowerShellCommand command)
        {
            // it's fine if there's already a default parameter set
            if (command.ParameterSets.Any(x => x.IsDefault))
            {
                // An existing default is kept even when it is not the first set.
                return;
            }

            // if not, assign the first parameter set as default
            var firstSet = command.ParameterSets.FirstOrDefault();
            // An empty parameter set list leaves the command with no default at all.
            if (firstSet != null)
            {
                // Example: for sets [A, B] with neither marked default, A becomes default and B is
                // unchanged.
                firstSet.IsDefault = true;
            }
        }

        /// <summary>
        /// Loads a mapping for the special Orchestrator.AssetManagement.Cmdlets PowerShell module since we cannot analyze
        /// it by loading it in a PowerShell runspace. Therefore, for the given moduleName and commandName we load a hard-coded
        /// <see cref="PowerShellCommand"/> that we want to be able to obtain information for
        /// </summary>
        /// <returns>The <see cref="PowerShellCommand"/> to the analyze command</returns>
        private PowerShellCommand GetAssetManagementCommand()
        {
            // Names compare case-insensitively, so 'get-automationcertificate' also matches, and
            // each branch returns a newly built model from one of the static factories below.
            if (CommandName.Equals("Get-AutomationCertificate", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetGetAutomationCertificateCommand();
            }
            if (CommandName.Equals("Get-AutomationPSCredential", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetGetAutomationCredentialCommand();
            }
            if (CommandName.Equals("Get-AutomationConnection", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetGetAutomationConnectionCommand();
            }
            if (CommandName.Equals("Get-AutomationVariable", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetGetAutomationVariableCommand();
            }
            if (CommandName.Equals("Set-AutomationVariable", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetSetAutomationVariable();
            }
            if (CommandName.Equals("Start-AutomationRunbook", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetStartAutomationRunbook();
            }
            if (CommandName.Equals("Wait-AutomationJob", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetWaitAutomationJob();
            }

            // Any other name in this module gives null, which DoRun reports as not found, and
            // nothing is cached for it.
            return null;
        }

        /// <summary>
        /// Obtains the complete mapping for a <see cref="PowerShellCommand"/> object from a given PowerShell module and command
        /// </summary>
        /// <returns>The <see cref="PowerShellCommand"/> object</returns>
        private PowerShellCommand GetCommand()
        {
            // Joins module and command with a dot, e.g.
            // 'Orchestrator.AssetManagement.Cmdlets.Get-AutomationVariable'. A null or empty
            // ModuleName gives '.Get-AutomationVariable', a separate key even though both resolve
            // to the same hard-coded model.
            string key = ModuleName + "." + CommandName;

            // A hit returns the stored object without running PowerShell, so a command's
            // information stays as first resolved for as long as this cache is used.
            if (_cache.Commands.TryGetValue(key, out var command))
            {
                return command;
            }

            PowerShellCommand result;
            // This is Azure Automation, load our hard-coded command - we can get basic information, it's what we need
            if (string.IsNullOrEmpty(ModuleName) || ModuleName.Equals("Orchestrator.AssetManagement.Cmdlets", StringComparison.InvariantCultureIgnoreCase))
            {
                // An empty module name is treated as this module, so only its seven hard-coded
                // names resolve here.
                result = GetAssetManagementCommand();
            }
            else
            {
                // The default session state loads the standard built-in commands, which makes
                // Get-Command available to the pipeline below.
                var sessionState = InitialSessionState.CreateDefault();

                // The individual command might be coming from a different module because
                // some modules have the same command
                using (Runspace runspace = RunspaceFactory.CreateRunspace(sessionState))
                {
                    runspace.Open();

                    using PowerShell powerShell = PowerShell.Create(sessionState);
                    powerShell.AddCommand("Get-Command")
                        .AddParameter("Name", CommandName);

                    // For Microsoft.PowerShell.Core the Module filter is left off and Get-Command
                    // searches by name alone; for any other module the filter limits matches to
                    // that module.
                    if (!"Microsoft.PowerShell.Core".Equals(ModuleName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        powerShell.AddParameter("Module", ModuleName);
                    }

                    var commands = powerShell.Invoke<CommandInfo>();
                    // Only the first match is kept, and Convert maps the CommandInfo into the
                    // shared model; no match gives null.
                    PowerShellCommand detailedCommand = commands.FirstOrDefault()?.Convert();

                    // A found command is discarded whenever the pipeline reported errors.
                    if (!powerShell.HadErrors)
                    {
                        result = detailedCommand;
                    }
                    else
                    {
                        var firstError = powerShell.Streams.Error.FirstOrDefault();
                        if (firstError != null)
                        {
                            // The first error record's text becomes the exception message; it
                            // leaves DoRun and the base Run reports it as an error response.
                            throw new Exception(firstError.ToString());
                        }

                        // Errors flagged without any error record fall through to null and are
                        // reported as not found.
                        result = null;
                    }
                }
            }

            // Only successful lookups are cached, so a not-found or failed name is looked up again
            // on the next run.
            if (result != null)
            {
                // TryAdd keeps an entry already stored under this key, but this call's own result
                // is still returned.
                _cache.Commands.TryAdd(key, result);
            }

            return result;
        }
        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetGetAutomationCertificateCommand()
        {
            // Builds a single set with one required string parameter, Name; the Syntax text is for
            // display and is not derived from Parameters.
            return new PowerShellCommand
            {
                Name = "Get-AutomationCertificate",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>() { "System.Security.Cryptography.X509Certificates.X509Certificate2" },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("Name")
                    {
                        // Each hard-coded set is already marked default, so
                        // AssignDefaultParameterSet leaves these models unchanged.
                        IsDefault = true,
                        Syntax = "[-Name] <string> [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("Name", null)
                            {
                                // TypeName is taken from typeof(...).FullName, here
                                // 'System.String'.
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };

        }
        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetGetAutomationConnectionCommand()
        {
            // Same Name-only shape as the certificate model, differing only in command name and a
            // Hashtable output type.
            return new PowerShellCommand
            {
                Name = "Get-AutomationConnection",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>() { "System.Collections.Hashtable" },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("Name")
                    {
                        IsDefault = true,
                        Syntax = "[-Name] <string> [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetGetAutomationCredentialCommand()
        {
            // Built under the name Get-AutomationPSCredential, which the matching branch in
            // GetAssetManagementCommand checks for; the output type is PSCredential.
            return new PowerShellCommand
            {
                Name = "Get-AutomationPSCredential",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>() { "System.Management.Automation.PSCredential" },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("Name")
                    {
                        IsDefault = true,
                        Syntax = "[-Name] <string> [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetGetAutomationVariableCommand()
        {
            // The output is declared as PSObject, so no more specific type is given for the
            // variable's value.
            return new PowerShellCommand
            {
                Name = "Get-AutomationVariable",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>() { "System.Management.Automation.PSObject" },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("Name")
                    {
                        IsDefault = true,
                        Syntax = "[-Name] <string> [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetSetAutomationVariable()
        {
            // Has two required parameters: Name as a string and Value typed as System.Object, so
            // any value is accepted.
            return new PowerShellCommand
            {
                Name = "Set-AutomationVariable",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>()
                {
                    "System.Object"
                },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("Name")
                    {
                        IsDefault = true,
                        Syntax = "[-Name] <string> -Value <Object>  [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            },
                            new Shared.Models.Parameter("Value", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(object).FullName
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetStartAutomationRunbook()
        {
            // Uses '__AllParameterSets', the PowerShell name for parameters that belong to every
            // set.
            return new PowerShellCommand
            {
                Name = "Start-AutomationRunbook",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>()
                {
                    "System.Guid"
                },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("__AllParameterSets")
                    {
                        // Only Name is required here, and the four parameters are listed
                        // alphabetically.
                        IsDefault = true,
                        Syntax = "[-Name] <string> [-Parameters <IDictionary>] [-RunOn <string>] [-JobId <guid>] [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("JobId", null)
                            {
                                // typeof(Guid).FullName gives 'System.Guid' as the recorded type
                                // name.
                                IsRequired = false,
                                TypeName = typeof(Guid).FullName
                            },
                            new Shared.Models.Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            },
                            new Shared.Models.Parameter("Parameters", null)
                            {
                                IsRequired = false,
                                TypeName = typeof(System.Collections.IDictionary).FullName
                            },
                            new Shared.Models.Parameter("RunOn", null)
                            {
                                IsRequired = false,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Creates hard-coded PowerShellCommand that does the loading for us
        /// </summary>
        private static PowerShellCommand GetWaitAutomationJob()
        {
            // Only Id is required, typed 'System.Guid[]', and OutputJobsTransitionedToRunning is
            // recorded as a switch through SwitchParameter's full type name.
            return new PowerShellCommand
            {
                Name = "Wait-AutomationJob",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                OutputTypes = new List<string>()
                {
                    "System.Guid"
                },
                ParameterSets = new List<ParameterSet>()
                {
                    new ParameterSet("__AllParameterSets")
                    {
                        IsDefault = true,
                        Syntax = "-Id <guid[]> [-TimeoutInMinutes <int>] [-DelayInSeconds <int>] [-OutputJobsTransitionedToRunning]  [<CommonParameters>]",
                        Parameters = new List<Shared.Models.Parameter>()
                        {
                            new Shared.Models.Parameter("DelayInSeconds", null)
                            {
                                // The limits quoted in these Description strings are text only;
                                // nothing in this model enforces them.
                                IsRequired = false,
                                Description = "Specifies the time in seconds between retries to retrieve the job status list. The minimum time between retries is 30 seconds, and the maximum is 300 seconds.",
                                TypeName = typeof(int).FullName
                            },
                            new Shared.Models.Parameter("Id", null)
                            {
                                IsRequired = true,
                                Description = "Specifies the list of job IDs that can be passed to this cmdlet. The maximum number of job IDs is 1000.",
                                TypeName = typeof(Guid[]).FullName
                            },
                            new Shared.Models.Parameter("OutputJobsTransitionedToRunning", null)
                            {
                                IsRequired = false,
                                Description = "Specifies if the cmdlet outputs Running jobs.",
                                TypeName = typeof(SwitchParameter).FullName
                            },
                            new Shared.Models.Parameter("TimeoutInMinutes", null)
                            {
                                IsRequired = false,
                                Description = "Specifies the maximum time in minutes that this cmdlet can run. The default timeout is 5 minutes. The maximum allowed is 60 minutes.",
                                TypeName = typeof(int).FullName
                            }
                        }
                    }
                }
            };
        }
    }
}
