/*
 * Lifecycle states of a subscription, with Unknown as the zero default.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public enum SubscriptionState
    {
        Unknown,
        Enabled,
        Warned,
        PastDue,
        Disabled,
        Deleted,
    }
}
