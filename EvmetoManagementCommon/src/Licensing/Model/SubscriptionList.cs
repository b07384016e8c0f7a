using System.Collections.Generic;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The subscriptions a module licence covers.
    /// </summary>
    public class SubscriptionList
    {
        public List<LicensedSubscription> Subscriptions { get; set; } = new List<LicensedSubscription>();
    }
}
