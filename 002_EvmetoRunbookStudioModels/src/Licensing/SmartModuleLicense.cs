namespace Evmeto.RunbookStudio.Models.Licensing
{
    /// <summary>
    /// The licence of a smart module as the licence file grants it. Tenants and Subscriptions
    /// list the ids a Tenant or Subscription licence is tied to.
    /// </summary>
    public sealed class SmartModuleLicense
    {
        public SmartModuleLicense(Guid moduleId)
        {
            ModuleId = moduleId;
        }

        /// <summary>
        /// Null when the licence has no expiry.
        /// </summary>
        public DateTimeOffset? ExpiryTime { get; set; }

        public SmartModuleLicenseType LicenseType { get; set; }

        public Guid ModuleId { get; }

        public string ModuleName { get; set; } = string.Empty;

        public List<Guid> Subscriptions { get; set; } = [];

        public List<Guid> Tenants { get; set; } = [];
    }
}
