/*
 * Reports whether a named public property of a change-tracking object counts for tracking; an
 * empty name or an unknown property counts as untracked, as does a property marked
 * NoChangeTracking.
 */
using System.ComponentModel;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class ChangeTrackingExtensions
    {
        public static bool IsTracked(this IChangeTracking source, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return false;
            }

            var property = source.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return false;
            }

            return !property.IsAttributeDefined<NoChangeTracking>();
        }
    }
}
