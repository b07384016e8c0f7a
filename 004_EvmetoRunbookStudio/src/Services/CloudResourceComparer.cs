/*
 * Treats two automation entities as equal when both their account ID and name match, and hashes
 * those same two fields; two null entities compare equal.
 */
using Evmeto.RunbookStudio.Models.Automation;

using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Services;

internal class CloudResourceComparer : IEqualityComparer<AutomationEntity>
{
    public bool Equals( AutomationEntity x, AutomationEntity y )
    {
        return x?.AccountId == y?.AccountId && x?.Name == y?.Name;
    }

    public int GetHashCode( AutomationEntity obj )
    {
        return HashCode.Combine( obj.AccountId, obj.Name );
    }
}
