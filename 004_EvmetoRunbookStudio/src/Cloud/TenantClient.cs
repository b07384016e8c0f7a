/*
 * Brings the stored subscriptions of one tenant in line with the subscriptions listed through the
 * Azure SDK. Stored rows are loaded into a dictionary keyed by resource id. Each listed
 * subscription that the tenant owns or manages is matched against that dictionary, then updated,
 * deleted or added, and taken out of the dictionary. Rows still left afterwards are deleted, and
 * all changes are saved at the end.
 */
using Azure;
using Azure.ResourceManager.Resources;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;
using Splat;
using AzureSubscriptionState = Azure.ResourceManager.Resources.Models.SubscriptionState;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class TenantClient : IEnableLogger
{
    private readonly AutomationDbContext _context;
    private readonly SubscriptionCollection _subscriptions;
    private readonly AutomationDbContext _dbContext;

    public TenantClient(AutomationDbContext dbContext, SubscriptionCollection subscriptions, Tenant tenant)
    {
        _context = dbContext;
        _subscriptions = Ensure.Any.IsNotNull(subscriptions, nameof(subscriptions));
        _dbContext = Ensure.Any.IsNotNull(_context, nameof(dbContext));
        Tenant = Ensure.Any.IsNotNull(tenant, nameof(tenant));
    }

    public Tenant Tenant { get; }

    public async Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default)
    {
        var result = Result.Ok();
        // ToDictionaryAsync throws on a repeated resource id, which ends the call before any
        // subscription is listed.
        var currentItems = await _dbContext.Subscriptions
                                    .Where(x => x.TenantId == Tenant.TenantId)
                                    .ToDictionaryAsync(x => x.ResourceId!, cancellationToken)
                                    .ConfigureAwait(false);

        try
        {
            await foreach (var resource in _subscriptions.GetAllAsync(cancellationToken).ConfigureAwait(false))
            {
                // A listed subscription that this tenant neither owns nor manages is skipped. If
                // it was stored under this tenant, it stays in the dictionary and is deleted as
                // stale.
                if (resource.Data.TenantId != Tenant.TenantId &&
                    !resource.Data.ManagedByTenants.Select(t => t.TenantId)
                             .OfType<Guid>()
                             .Contains(Tenant.TenantId))
                {
                    continue;
                }

                var resourceId = resource.Id.ToString();

                try
                {
                    var disabled = resource.Data.State == AzureSubscriptionState.Deleted;

                    // if the subscription is disabled, the account query will fail
                    if (currentItems.Remove(resourceId, out var currentItem))
                    {
                        // The row is taken out of the dictionary first, so no outcome below, an
                        // error included, lets it be deleted as stale. A deleted subscription, or
                        // one with no automation accounts, loses its row.
                        if (disabled || !await resource.HasAutomationAccounts(cancellationToken)
                                                      .ConfigureAwait(false))
                        {
                            _dbContext.Remove(currentItem);

                            continue;
                        }

                        if (resource.Data.IsChanged(currentItem))
                        {
                            resource.Data.UpdateEntity(currentItem);
                        }

                        continue;
                    }

                    // A new subscription is stored only when it is not deleted and has automation
                    // accounts.
                    if (disabled || !await resource.HasAutomationAccounts(cancellationToken)
                                                  .ConfigureAwait(false))
                    {
                        continue;
                    }

                    var subscription = CreateFromResourceData(resource.Data);

                    _dbContext.Subscriptions.Add(subscription);
                }
                catch (Exception ex)
                {
                    // A failure on one subscription is recorded, and listing goes on with the
                    // next.
                    result.WithError($"Failed to synchronize subscription {resource}. {ex.Message}");
                }
            }
        }
        catch (RequestFailedException ex)
        {
            result.WithError("Failed to synchronize subscriptions. " + ex.Message);
            // Clearing the dictionary keeps a failed or partial listing from deleting rows it
            // never reached. Changes made before the failure are still saved.
            currentItems.Clear();
        }

        foreach (var staleSubscription in currentItems.Values)
        {
            // this item has been removed from Azure
            _context.Remove(staleSubscription);
        }

        await _dbContext.SaveChangesAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// New rows start disabled and record this tenant both as TenantId and as a managing tenant,
    /// even when the subscription's own tenant id differs. Listed managing tenants without an id
    /// are skipped.
    /// </summary>
    private Subscription CreateFromResourceData(SubscriptionData data)
    {
        // The state is parsed by name; a null or unrecognised state becomes Unknown.
        var state = Enum.TryParse<SubscriptionState>(data.State?.ToString(), out var stateValue)
                        ? stateValue
                        : SubscriptionState.Unknown;

        var subscription = new Subscription(data.SubscriptionId, data.DisplayName)
        {
            IsDisabled = true,
            State = state,
            TenantId = Tenant.TenantId,
            ResourceId = data.Id.ToString(),
            SyncStatus = SyncStatus.Synchronized
        };

        subscription.ManagedByTenants.Add(Tenant.TenantId);

        foreach (var m in data.ManagedByTenants)
        {
            if (m.TenantId.HasValue)
            {
                subscription.ManagedByTenants.Add(m.TenantId.Value);
            }
        }

        return subscription;
    }
}
