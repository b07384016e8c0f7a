using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="SmartConnectionFieldDefinition"/>s
    /// </summary>
    internal static class SmartConnectionFieldDefinitionExtensions
    {
        /// <summary>
        /// Filters out any fields which aren't relevant to runbook studio's new editor - e.g. license key
        /// </summary>
        /// <param name="items"></param>
        public static IEnumerable<SmartConnectionFieldDefinition> ExcludeLicenseKey(this IEnumerable<SmartConnectionFieldDefinition> items)
        {
            // A null sequence throws; an empty one yields an empty result.
            Ensure.Any.IsNotNull(items, nameof(items));
            // Exact, case-sensitive match, so only "LicenseKey" is dropped; "licensekey" passes
            // through. Filtering is deferred until enumeration.
            return items.Where(connectionField => !connectionField.Name.Equals("LicenseKey", StringComparison.Ordinal));
        }
    }
}
