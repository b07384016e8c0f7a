using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// This command will finalize the activity and produce the proper XML for
    /// the activity in the ROM.
    /// </summary>
    public sealed class FinalizeActivityCommand : DiscoveryCommand
    {
        /// <summary>
        /// Shared with the other commands so a module assembly loaded once is reused across
        /// commands in this process.
        /// </summary>
        private readonly DiscoveryCache _cache;

        public FinalizeActivityCommand(DiscoveryCache cache)
        {
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// The activity definition
        /// </summary>
        public SmartActivity ActivityDefinition { get; set; }

        /// <summary>
        /// The activity properties
        /// </summary>
        public Dictionary<string, string> Configuration { get; set; }

        /// <summary>
        /// The discovery DLL name
        /// </summary>
        public string DiscoveryClassName { get; set; }

        public bool IsSplatEnabled { get; set; }

        /// <summary>
        /// The module to be loaded
        /// </summary>
        public string ModulePath { get; set; }

        protected override string DoRun()
        {
            return FinalizeActivity();
        }

        /// <summary>
        /// Gets the XML for the activity with options added
        /// </summary>
        /// <returns>The ROM XML</returns>
        private string FinalizeActivity()
        {
            try
            {
                var activityType = GetCommand(
                    ActivityDefinition.ActivityType.ModuleName,
                    ActivityDefinition.ActivityType.CommandName);

                // activityType can be null when Get-Command finds nothing; CommandActivityType
                // then receives null.
                CommandActivity commandActivity = new CommandActivity(new CommandActivityType(activityType), ActivityDefinition.Id);

                IDiscoveryGateway gateway = LoadDiscoveryGateway();
                FinalizeContext context = new FinalizeContext(
                    ActivityDefinition,
                    commandActivity)
                {
                    IsSplattingEnabled = IsSplatEnabled,
                    Properties = Configuration
                };

                // The gateway may replace context.CommandActivity, so the serialized value is read
                // after this call.
                gateway.FinalizeActivity(context);
                // Set the explicit type name handling for the command activity so we can 
                // correctly deserialize the polymorphic command activity types on the .NET
                // side.
                return JsonConvert.SerializeObject(context.CommandActivity, SerializerSettings);
            }
            catch (Exception ex)
            {
                // Only the message survives; the gateway and class-name context from inner
                // exceptions is already in it.
                throw new DiscoveryException(ex.Message);
            }
        }

        /// <summary>
        /// Auto writes $type only where the runtime type differs from the declared one;
        /// RoundtripKind keeps date offsets and Decimal keeps float precision on read-back.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            FloatParseHandling = FloatParseHandling.Decimal
        };

        private static PowerShellCommand GetCommand(string moduleName, string commandName)
        {
            try
            {
                // Uses the default runspace, so the module must be importable in-process for
                // Get-Command -Module to find it.
                using (PowerShell powerShell = PowerShell.Create())
                {
                    var command = powerShell.AddCommand("Get-Command")
                        .AddParameter("Name", commandName)
                        .AddParameter("Module", moduleName);

                    var commands = command.Invoke<CommandInfo>();
                    // Returns null when nothing matches rather than throwing; the first match wins
                    // if several do.
                    return commands.FirstOrDefault()?.Convert();
                }
            }
            catch (Exception ex)
            {
                throw new DiscoveryException($"Failed to load get PowerShell command '{commandName}'. {ex.Message}");
            }
        }

        /// <summary>
        /// Loads the discovery class to be used to load and update the activity
        /// </summary>
        private IDiscoveryGateway LoadDiscoveryGateway()
        {
            try
            {
                if (TryLoadAssembly(ModulePath, out var assembly))
                {
                    return (IDiscoveryGateway)assembly.CreateInstance(DiscoveryClassName);
                }

                throw new DiscoveryException($"Failed to load discovery module '{ModulePath}'.");
            }
            catch (Exception)
            {
                // The inner exception message, including the module-load failure, is discarded
                // here.
                throw new DiscoveryException($"Failed to load discovery class '{DiscoveryClassName}'.");
            }
        }

        /// <summary>
        /// Checks if the given assembly is already in the cache. If it is, then returns the assembly from the cache.
        /// Otherwise, loads the assembly
        /// </summary>
        /// <param name="filePath">The assembly to be loaded</param>
        private bool TryLoadAssembly(string filePath, out Assembly result)
        {
            result = null;
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (_cache.LoadedAssemblies.TryGetValue(filePath, out result))
            {
                return true;
            }

            try
            {
                // LoadFrom loads into the load-from context; a path already loaded yields the same
                // assembly.
                result = Assembly.LoadFrom(filePath);
                _cache.LoadedAssemblies.TryAdd(filePath, result);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
