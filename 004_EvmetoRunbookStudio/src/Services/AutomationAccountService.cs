/*
 * Toggles synchronization for an Automation account in the database and keeps its subscription's
 * disabled flag in step, and passes entity deletion and license-key updates to the injected Azure
 * and license services. Each toggle opens a short-lived context from the factory, attaches the
 * caller's detached account, changes flags and saves once, so the account and subscription updates
 * are written together. Only RunbookStudioException becomes a failed result; any other exception
 * reaches the caller.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

public sealed class AutomationAccountService : IAutomationAccountService
{
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    private readonly ILicenseService _licenseService;
    private readonly IAzureService _azureService;

    public AutomationAccountService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureService azureService, ILicenseService licenseService)
    {
        _dbContextFactory = Ensure.Any.IsNotNull(dbContextFactory);
        _licenseService = Ensure.Any.IsNotNull(licenseService);
        _azureService = Ensure.Any.IsNotNull(azureService);
    }

    public async Task<FluentResults.Result> EnableAsync(AutomationAccount account)
    {
        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Attach tracks the detached account as unchanged, so only the flag set next is
            // written as modified on save.
            dbContext.Attach(account);
            account.IsDisabled = false;

            var subscription = await dbContext.Subscriptions.FindAsync(account.SubscriptionId!);
            // Re-enabling any one account is enough to re-enable a disabled subscription; a
            // subscription that is not found is skipped.
            if (subscription?.IsDisabled == true)
            {
                subscription.IsDisabled = false;
            }

            await dbContext.SaveChangesAsync();

            return FluentResults.Result.Ok();
        }
        catch (RunbookStudioException rsEx)
        {
            return FluentResults.Result.Fail($"Failed to enable synchronization for Automation account {account}. {rsEx.Message}");
        }
    }
    
    public async Task<FluentResults.Result> DisableAsync(AutomationAccount account)
    {
        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            dbContext.Attach(account);
            account.IsDisabled = true;

            // The filter runs in the database and All runs in memory. Because account is already
            // tracked, the query returns that same instance with its unsaved IsDisabled = true, so
            // the subscription is disabled only when this was its last enabled account.
            if (dbContext.Accounts.Where(a => a.SubscriptionId == account.SubscriptionId).ToList().All(a => a.IsDisabled))
            {
                var subscription = await dbContext.Subscriptions.FindAsync(account.SubscriptionId!);
                if (subscription != null)
                {
                    subscription.IsDisabled = true;
                }
            }

            await dbContext.SaveChangesAsync();

            return FluentResults.Result.Ok();
        }
        catch (RunbookStudioException rsEx)
        {
            return FluentResults.Result.Fail($"Failed to disable synchronization for Automation account {account}. {rsEx.Message}");
        }
    }

    public async Task<FluentResults.Result> DeleteEntityAsync(AutomationEntity entity)
    {
        return await _azureService.DeleteAsync(entity);
    }

    public async Task<FluentResults.Result> UpdateLicenseKeysAsync(AutomationAccount account)
    {
        return await _licenseService.UpdateLicenseKeysAsync(account);
    }
}
