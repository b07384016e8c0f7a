/*
 * Pulls a tenant's resources from Azure Resource Manager into the database in three phases: the
 * tenant's subscriptions, then each enabled subscription, then each enabled Automation account.
 * SynchronizeAsync runs the phases in that order on one context and saves after each of the first
 * two, so changes tracked there are persisted before later phases query. Failures are collected as
 * FluentResults errors instead of aborting, and cancellation stops the loops early and returns
 * what was gathered so far without throwing.
 */
using Azure.Core;
using Azure.ResourceManager;
using FluentResults;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;
using AutomationAccountResource = Azure.ResourceManager.Automation.AutomationAccountResource;

namespace Evmeto.RunbookStudio.Services;

internal sealed class AzureResourceSynchronizer : Splat.IEnableLogger
{
    private readonly Tenant _tenant;
    private readonly ArmClient _armClient;
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;

    public AzureResourceSynchronizer(Tenant tenant, ArmClient armClient, IDbContextFactory<AutomationDbContext> dbContextFactory)
    {
        _tenant = tenant;
        _armClient = armClient;
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Example: if the tenant phase succeeds, one subscription throws and two accounts sync
    /// cleanly, the returned result is failed with a single error, that subscription's exception
    /// message.
    /// </summary>
    public async Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        var tenantResult = await SynchronizeTenant(dbContext, cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);

        var subscriptionResults = await SynchronizeSubscriptions(dbContext, cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);

        var result = Result.Merge(tenantResult, subscriptionResults);
        // Disabled accounts are skipped, and Include loads each account's Subscription with it.
        var accounts = dbContext.Accounts.Include(a => a.Subscription).Where(a => !a.IsDisabled);
        foreach (var account in accounts)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            var accountResult = await SynchronizeAccount(account, cancellationToken);
            // WithErrors appends to the running result, so one account's failure never stops the
            // others.
            result.WithErrors(accountResult.Errors);
        }

        return result;
    }


    private SubscriptionClient CreateSubscriptionClient(AutomationDbContext dbContext, Subscription subscription)
    {
        // Builds the ARM resource id from the stored subscription id; the subscription resource is
        // then obtained from it without a service call.
        var subscriptionId = global::Azure.ResourceManager.Resources.SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
        var subscriptionResource = _armClient.GetSubscriptionResource(subscriptionId);

        return new SubscriptionClient(dbContext, subscriptionResource, subscription);
    }

    private TenantClient CreateTenantClient()
    {
        // The tenant client gets its own context from the factory, not the one SynchronizeAsync
        // saves.
        var dbContext = _dbContextFactory.CreateDbContext();
        var subscriptionCollection = _armClient.GetSubscriptions();

        return new TenantClient(dbContext, subscriptionCollection, _tenant);
    }

    private async Task<Result> SynchronizeAccount(AutomationAccount account, CancellationToken cancellationToken)
    {
        var synchronizer = new AutomationAccountSynchronizer(_armClient, account, _dbContextFactory);
        return await synchronizer.SynchronizeAsync(cancellationToken);    
    }

    private async Task<Result> SynchronizeSubscription(AutomationDbContext dbContext, Subscription subscription, CancellationToken cancellationToken)
    {
        try
        {
            // Any exception from creating the client or synchronizing becomes a failed result
            // carrying only its message, so one bad subscription does not end the loop.
            return await CreateSubscriptionClient(dbContext, subscription).SynchronizeAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            return Result.Fail(ex.Message);
        }
    }

    private async Task<Result> SynchronizeSubscriptions(AutomationDbContext dbContext, CancellationToken cancellationToken)
    {
        var subscriptions = dbContext.Subscriptions.Where(s => !s.IsDisabled);
        var result = Result.Ok();

        foreach (var subscription in subscriptions)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break; // Exit the loop if cancellation is requested
            }

            var subscriptionResult = await SynchronizeSubscription(dbContext, subscription, cancellationToken);
            result.WithErrors(subscriptionResult.Errors);
        }

        return result;
    }

    private async Task<Result> SynchronizeTenant(AutomationDbContext dbContext, CancellationToken cancellationToken)
    {
        return await CreateTenantClient().SynchronizeAsync(cancellationToken).ConfigureAwait(false);
    }

}
