using Azure.ResourceManager.Resources;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
///     Represents the extensions for the <see cref="SubscriptionData" /> class.
/// </summary>
public static class SubscriptionDataExtensions
{
    /// <summary>
    ///     Updates the properties of a subscription with the data from the source data.
    /// </summary>
    /// <param name="data"> The source data used to update the subscription. </param>
    /// <param name="subscription"> The subscription to be updated. </param>
    public static void UpdateEntity(this SubscriptionData data, Subscription subscription)
    {
        // Same state mapping as on creation: a null or unrecognised state becomes Unknown.
        var state = Enum.TryParse<SubscriptionState>(data.State?.ToString(), out var stateValue)
                        ? stateValue
                        : SubscriptionState.Unknown;

        subscription.State = state;
        subscription.Name = data.DisplayName;
        // The stored tenant id is kept so the row stays under the tenant that lists it; it is only
        // filled in when none is stored yet, and a missing tenant id is stored as Guid.Empty.
        if (subscription.TenantId == Guid.Empty)
            subscription.TenantId = data.TenantId ?? Guid.Empty;
        subscription.SyncStatus = SyncStatus.Synchronized;
        // This only ever turns IsDisabled on. Once true it stays true, and a Disabled state also
        // sets it.
        subscription.IsDisabled = subscription.IsDisabled || state == SubscriptionState.Disabled;
        // Managing tenants with an id that the subscription lacks are added; none is removed.
        subscription.ManagedByTenants.AddRange(data.ManagedByTenants.Select(t => t.TenantId).OfType<Guid>().Except(subscription.ManagedByTenants));
    }
}
