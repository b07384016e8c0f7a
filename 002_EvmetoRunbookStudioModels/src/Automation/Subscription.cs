/*
 * Subscription entity that owns a list of automation accounts and records its tenant, state and
 * managing tenants.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public class Subscription : AzureEntity
    {
        public Subscription(string subscriptionId, string name) : base(name)
        {
            // Both lists start empty, and because AutomationAccounts has no setter, it keeps the
            // same list instance for the object's lifetime.
            AutomationAccounts = new List<AutomationAccount>();
            ManagedByTenants = new List<Guid>();
            SubscriptionId = subscriptionId;
        }

        public IList<AutomationAccount> AutomationAccounts { get; }

        public required Guid TenantId { get; set; }

        public bool IsDisabled { get; set; }

        public List<Guid> ManagedByTenants { get; set; }

        public SubscriptionState State { get; set; }

        public string SubscriptionId { get; set; }

        /// <summary>
        /// Returns the display name instead of the base ResourceId.
        /// </summary>
        public override string ToString() => Name;
    }
}
