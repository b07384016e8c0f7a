/*
 * Calls AcceptChanges on every item in sequence order after rejecting a null sequence; an empty
 * sequence does nothing.
 */
using EnsureThat;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Extensions;

public static class ChangeTrackingExtensions
{
    public static void AcceptChanges(this IEnumerable<IChangeTracking> items)
    {
        EnsureArg.IsNotNull(items, nameof(items));

        foreach (var item in items)
        {
            item.AcceptChanges();
        }
    }
}
