/*
 * Keeps the stored automation accounts of one subscription in line with the accounts Azure reports
 * for it. It gives the SynchronizableEntityClient base four steps: the local rows filtered by
 * subscription ID, the remote account data, a create step and an update step. Create and update
 * only change the DbContext and do not save.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Resources;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Microsoft.EntityFrameworkCore;
using AutomationAccount = Evmeto.RunbookStudio.Models.Automation.AutomationAccount;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class SubscriptionClient : SynchronizableEntityClient<AutomationAccount, AutomationAccountData>
{
    private readonly SubscriptionResource _subscriptionResource;

    public SubscriptionClient(AutomationDbContext dbContext, SubscriptionResource subscriptionResource, Models.Automation.Subscription subscription)
        : base(dbContext)
    {
        _subscriptionResource = Ensure.Any.IsNotNull(subscriptionResource);
        Subscription = Ensure.Any.IsNotNull(subscription);
    }

    public Models.Automation.Subscription Subscription { get; }

    protected override async Task<List<AutomationAccount>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Scopes local rows to this subscription, so accounts stored under other subscriptions are
        // left alone.
        return await DbContext.Accounts.Where(a => a.SubscriptionId == Subscription.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    protected override async Task<List<AutomationAccountData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        return await _subscriptionResource.GetAutomationAccountsAsync(cancellationToken).Select(a => a.Data).ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    protected override Task CreateLocalAsync(AutomationAccountData resourceData)
    {
        var entity = resourceData.CreateEntity();
        // Sets SubscriptionId after CreateEntity so the new row falls inside GetLocalItemsAsync's
        // filter.
        entity.SubscriptionId = Subscription.Id;
        // Only starts tracking the entity. It is saved whenever the context's changes are saved.
        DbContext.Accounts.Add(entity);
        return Task.CompletedTask;
    }

    protected override Task UpdateLocalAsync(AutomationAccountData resourceData, AutomationAccount entity)
    {
        resourceData.UpdateEntity(entity);
        return Task.CompletedTask;
    }
}
