using System.Windows.Controls;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Extension methods for PowerShell-related classes
    /// </summary>
    public static class PowerShellExtensions
    {
        /// <summary>
        /// List of common parameter names, which are set by the Common attribute
        /// </summary>
        private static readonly List<string> CommonParameterNames =
        [
            "Debug", "ErrorAction", "ErrorVariable", "InformationVariable", "InformationAction", "OutVariable", "OutBuffer",
            "PipelineVariable", "Verbose", "WarningAction", "WarningVariable", "WriteInformation"
        ];

        /// <summary>
        /// Gets the parameter set of the given name
        /// </summary>
        /// <param name="parameterSets">Collection of parameter sets</param>
        /// <param name="name">Name of the parameter set</param>
        /// <returns>The parameter set with the given name (case-insensitive). If not found and name == "Default", then try to find "__AllParameterSets".</returns>
        public static ParameterSet? GetParameterSet(this IEnumerable<ParameterSet> parameterSets, string name)
        {
            // A null collection throws instead of returning null; an empty one returns null.
            Ensure.Any.IsNotNull(parameterSets, nameof(parameterSets));
            // Null or empty names throw, so callers cannot ask for an unnamed set.
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));

            // The first set that matches wins, so order matters: an "__AllParameterSets" entry
            // placed before an explicit "Default" set is the one returned for "Default".
            foreach (var parameterSet in parameterSets)
            {
                // Names compare without regard to case, e.g. "default" matches "Default".
                if (parameterSet.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return parameterSet;

                // "Default" also resolves to the "__AllParameterSets" set, which covers commands
                // that declare no named sets.
                if (parameterSet.Name.Equals("__AllParameterSets", StringComparison.InvariantCultureIgnoreCase)
                    && name.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    return parameterSet;
            }

            // No match gives null rather than throwing; callers must check.
            return null;
        }

        /// <summary>
        /// Returns true if the parameter is a common parameter
        /// </summary>
        /// <param name="parameterInfo"></param>
        public static bool IsCommonParameter(this Parameter parameterInfo)
        {
            // A null parameter throws instead of being treated as not common.
            Ensure.Any.IsNotNull(parameterInfo, nameof(parameterInfo));

            // Compares the parameter Id, not a display name, with case-sensitive List.Contains, so
            // "verbose" is not treated as common.
            return CommonParameterNames.Contains(parameterInfo.Id);
        }

        /// <summary>
        /// Returns true if the activity type is the Orchestrator.AssetManagement module
        /// </summary>
        public static bool IsOrchestratorAssetManagementActivity(this CommandActivityType activityType)
        {
            // A null activity type throws.
            EnsureArg.IsNotNull(activityType, nameof(activityType));

            // Module name compares without regard to case; a null ModuleName does not match.
            return string.Equals(activityType.ModuleName, "Orchestrator.AssetManagement.Cmdlets", StringComparison.OrdinalIgnoreCase);
        }
    }
}
