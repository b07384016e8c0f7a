namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// An automation account of a subscription. Not an AutomationEntity: it is the owner of those.
    /// </summary>
    public sealed class AutomationAccount : AzureEntity
    {
        public AutomationAccount(string name)
            : base(name)
        {
        }

        public DateTimeOffset? CloudCreationTime { get; set; }

        public DateTimeOffset? CloudLastModifiedTime { get; set; }

        public bool IsDisabled { get; set; }

        public string Location { get; set; } = string.Empty;

        public string ResourceGroupName { get; set; } = string.Empty;

        public Subscription Subscription { get; set; } = null!;

        /// <summary>
        /// Foreign key to Subscription.Id (the database key, not the Azure subscription id).
        /// </summary>
        public int SubscriptionId { get; set; }

        public bool IsOwnedBy(Subscription subscription)
        {
            ArgumentNullException.ThrowIfNull(subscription);
            return SubscriptionId == subscription.Id;
        }
    }
}
