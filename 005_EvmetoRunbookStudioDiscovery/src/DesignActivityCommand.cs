using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Shared.Discovery;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// This command will look at the activity XML and get an XML output do display
    /// activity UI with options
    /// </summary>
    public sealed class DesignActivityCommand : DiscoveryCommand
    {
        /// <summary>
        /// Shared with the other commands so a module assembly loaded once is reused across
        /// commands in this process.
        /// </summary>
        private readonly DiscoveryCache _cache;

        public DesignActivityCommand(DiscoveryCache cache)
        {
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// The activity definition
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// The changed property
        /// </summary>
        public string ChangedProperty { get; set; }

        /// <summary>
        /// The activity properties
        /// </summary>
        public Dictionary<string, string> Configuration { get; set; }

        /// <summary>
        /// The discovery DLL name
        /// </summary>
        public string DiscoveryClassName { get; set; }

        /// <summary>
        /// The module to be loaded
        /// </summary>
        public string ModulePath { get; set; }

        protected override string DoRun()
        {
            return DesignActivity();
        }

        /// <summary>
        /// Gets the XML for the activity with options filled out from configuration
        /// </summary>
        /// <returns>The activity XML</returns>
        private string DesignActivity()
        {
            try
            {
                // A null gateway from a missing class name surfaces as a NullReferenceException
                // below, which the catch rewraps with the activity name.
                IDiscoveryGateway gateway = LoadDiscoveryGateway();
                DesignContext context = new DesignContext(ActivityName, Configuration)
                {
                    ChangedProperty = ChangedProperty
                };

                // The gateway fills context.SmartDesign in place; only that property is returned,
                // serialized without type names.
                gateway.DesignActivity(context);

                return JsonConvert.SerializeObject(context.SmartDesign);
            }
            catch (Exception ex)
            {
                // Wrapping keeps only the inner message; Run turns this into an error response, so
                // the stack trace is not reported.
                throw new DiscoveryException($"Failed to design activity '{ActivityName}'. {ex.Message}");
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
                    // CreateInstance returns null when no type has this full name, and the cast
                    // throws InvalidCastException when the type does not implement
                    // IDiscoveryGateway.
                    return (IDiscoveryGateway)assembly.CreateInstance(DiscoveryClassName);
                }

                // Thrown inside the try, so the catch below replaces this message with the
                // class-name message plus this text.
                throw new DiscoveryException($"Failed to load discovery module '{ModulePath}'.");
            }
            catch (Exception ex)
            {
                throw new DiscoveryException($"Failed to load discovery class '{DiscoveryClassName}'. {ex.Message}");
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
            // An empty path reports failure rather than letting LoadFrom throw ArgumentException.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // The cache is keyed on the path string exactly as given, so two spellings of one file
            // are cached separately.
            if (_cache.LoadedAssemblies.TryGetValue(filePath, out result))
            {
                return true;
            }

            try
            {
                result = Assembly.LoadFrom(filePath);
                // TryAdd ignores a concurrent insert for the same path; the assembly loaded here
                // is still returned.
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
