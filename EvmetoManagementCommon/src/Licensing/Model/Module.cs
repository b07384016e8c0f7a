using System;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A module as listed in a module licence file.
    /// </summary>
    public class Module
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public ModuleLicenseType Type { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public TenantList TenantList { get; set; }

        public SubscriptionList SubscriptionList { get; set; }
    }
}
