/*
 * Keeps a subscription's synchronization state in the automation database and passes license key
 * updates on to the license service. Connect streams automation account changes from the resource
 * registry for one subscription. DisableAsync and EnableAsync each open a short-lived context,
 * attach the caller's subscription object, set its flag and save. Only RunbookStudioException is
 * turned into a failed Result; other exceptions propagate to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

public sealed class SubscriptionService : ISubscriptionService
{
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    private readonly IAzureResourceRegistry _resourceRegistry;
    private readonly ILicenseService _licenseService;

    public SubscriptionService(IDbContextFactory<AutomationDbContext> dbContextFactory,
                               IAzureResourceRegistry resourceRegistry,
                               ILicenseService licenseService)
    {
        _dbContextFactory = dbContextFactory;
        _resourceRegistry = resourceRegistry;
        _licenseService = licenseService;
    }

    public IObservable<IChangeSet<AutomationAccount, string>> Connect(Subscription subscription)
    {
        // The filter compares each account's SubscriptionId with this subscription's Id; there is
        // no null check here.
        return _resourceRegistry.Connect<AutomationAccount>(x => x.SubscriptionId == subscription.Id);
    }

    public async Task<Result> DisableAsync(Subscription subscription)
    {
        Ensure.Any.IsNotNull(subscription, nameof(subscription));

        try
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            await using (dbContext)
            {
                // Attach must come before the flag change: EF Core records the current values when
                // it attaches, so only changes made afterwards are saved.
                dbContext.Attach(subscription);
                subscription.IsDisabled = true;

                // These accounts are loaded tracked, so their flags are written by the same
                // SaveChangesAsync as the subscription's.
                foreach (var account in await dbContext.Accounts.Where(a => a.SubscriptionId == subscription.Id).ToListAsync())
                {
                    account.IsDisabled = true;
                }

                await dbContext.SaveChangesAsync();
                return Result.Ok();
            }
        }
        catch (RunbookStudioException e)
        {
            return Result.Fail($"Failed to disable synchronization for subscription {subscription}. {e.Message}");
        }
    }

    public async Task<Result> EnableAsync(Subscription subscription)
    {
        Ensure.Any.IsNotNull(subscription, nameof(subscription));

        try
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();

            await using (dbContext)
            {
                dbContext.Attach(subscription);
                // Only the subscription's flag is cleared; accounts disabled earlier stay
                // disabled.
                subscription.IsDisabled = false;
                await dbContext.SaveChangesAsync();
                return Result.Ok();
            }
        }
        catch (RunbookStudioException e)
        {
            return Result.Fail($"Failed to enable synchronization for subscription {subscription}. {e.Message}");
        }
    }

    public async Task<Result> UpdateLicenseKeysAsync(Subscription subscription)
    {
        // Passed through unchanged, with no null check on the subscription.
        var result = await _licenseService.UpdateLicenseKeysAsync(subscription);
        return result;
    }
}
