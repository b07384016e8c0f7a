/*
 * Value key for an entitlement made of module, subscription and tenant, so two separately built
 * keys with the same three values compare equal and hash alike.
 */
using System;

namespace Evmeto.RunbookStudio.Services
{
    internal sealed class EntitlementKey : IEquatable<EntitlementKey>
    {
        public EntitlementKey(Guid moduleId, string subscriptionId, Guid tenantId)
        {
            ModuleId = moduleId;
            SubscriptionId = subscriptionId;
            TenantId = tenantId;
        }

        public Guid ModuleId { get; }

        public string SubscriptionId { get; }

        public Guid TenantId { get; }

        public bool Equals(EntitlementKey other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Static object.Equals treats two null SubscriptionId values as equal and boxes the
            // Guids before comparing them.
            return Equals(ModuleId, other.ModuleId)
                && Equals(SubscriptionId, other.SubscriptionId)
                && Equals(TenantId, other.TenantId);
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is EntitlementKey typedOther && Equals(typedOther);
        }

        public override int GetHashCode()
        {
            // ModuleId is left out of the hash, which stays consistent because equal keys share
            // subscription and tenant; keys that differ only by module collide.
            return HashCode.Combine(SubscriptionId, TenantId);
        }

        public static bool operator ==(EntitlementKey left, EntitlementKey right)
        {
            // Static object.Equals returns true when both sides are null, false when one is, and
            // otherwise calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(EntitlementKey left, EntitlementKey right)
        {
            return !Equals(left, right);
        }
    }
}
