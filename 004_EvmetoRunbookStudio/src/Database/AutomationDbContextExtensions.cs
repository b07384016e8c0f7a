/*
 * Extension methods over AutomationDbContext and its DbSets that look up automation entities by
 * numeric id, by Azure resource id, or by owning account plus name, and that mark entities for
 * saving. The Find-style methods return null on a miss. GetAccountAsync, GetVariableAsync,
 * GetRunbook and GetSchedule turn a miss into an exception. Name lookups always filter on
 * AccountId, so two accounts can hold entities with the same name. FindRunbook and FindSchedule
 * delegate to the DbSet FindByName overloads, and GetRunbook and GetSchedule build on those.
 */
using Azure.Core;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Evmeto.RunbookStudio.Database;

public static class AutomationDbContextExtensions
{
    /// <summary>
    /// Unlike the other Get methods here, a missing account raises InvalidOperationException rather
    /// than AzureResourceNotFoundException.
    /// </summary>
    public static async Task<AutomationAccount> GetAccountAsync(this AutomationDbContext dbContext, int id)
    {
        var account = await dbContext.Accounts
            .FirstOrDefaultAsync(a => a.Id == id);

        return account ?? throw new InvalidOperationException($"Account with ID {id} not found.");
    }

    /// <summary>
    /// Dispatch uses exact Type equality, so a subclass of a listed type does not match any branch
    /// and reaches the fallback Find. Each listed branch queries the database and returns null when
    /// no row has that id.
    /// </summary>
    public static AzureEntity? FindById(this AutomationDbContext dbContext, Type entityType, int id)
    {
        if (entityType == typeof(AutomationAccount))
        {
            return dbContext.Accounts.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationCertificate))
        {
            return dbContext.Certificates.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationConnection))
        {
            return dbContext.Connections.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationConnectionType))
        {
            return dbContext.ConnectionTypes.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationCredential))
        {
            return dbContext.Credentials.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationJobSchedule))
        {
            return dbContext.JobSchedules.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationRunbook))
        {
            return dbContext.Runbooks.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationSchedule))
        {
            return dbContext.Schedules.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(HybridWorker))
        {
            return dbContext.HybridWorkers.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationVariable))
        {
            return dbContext.Variables.FirstOrDefault(x => x.Id == id);
        }
        if (entityType == typeof(AutomationWebhook))
        {
            return dbContext.Webhooks.FirstOrDefault(x => x.Id == id);
        }

        // For unlisted types, EF's Find checks tracked entities first and then queries by primary
        // key. The cast yields null if the result is not an AzureEntity.
        return dbContext.Find(entityType, id) as AzureEntity;
    }

    /// <summary>
    /// ResourceType.Type is the type path without its provider namespace. For example,
    /// ".../providers/Microsoft.Automation/automationAccounts/a/runbooks/r" gives
    /// "automationAccounts/runbooks". The switch is case-sensitive, and an account's own id
    /// ("automationAccounts") hits the default and throws. A match also needs the stored ResourceId
    /// string to equal resourceId.ToString().
    /// </summary>
    public static async Task<AutomationEntity?> FindByResourceIdAsync(this AutomationDbContext dbContext, ResourceIdentifier resourceId)
    {
        var resourceType = resourceId.ResourceType;
        switch (resourceType.Type)
        {
            case "automationAccounts/certificates":
                return await dbContext.Certificates.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/connections":
                return await dbContext.Connections.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/connectionTypes":
                return await dbContext.ConnectionTypes.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/credentials":
                return await dbContext.Credentials.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/jobSchedules":
                return await dbContext.JobSchedules.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/runbooks":
                return await dbContext.Runbooks.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/schedules":
                return await dbContext.Schedules.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/variables":
                return await dbContext.Variables.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            case "automationAccounts/webhooks":
                return await dbContext.Webhooks.FirstOrDefaultAsync(x => x.ResourceId == resourceId.ToString());
            default:
                throw new InvalidOperationException($"The type {resourceId.ResourceType} is not supported");
        }
    }

    /// <summary>
    /// There is no ordering, so if duplicate names exist in one account, the row returned is not
    /// defined.
    /// </summary>
    public static AutomationConnectionType? FindByName(this DbSet<AutomationConnectionType> connectionTypes, AutomationAccount automationAccount, string name)
    {
        return connectionTypes.FirstOrDefault(x => x.AccountId == automationAccount.Id && x.Name.Equals(name));
    }

    public static AutomationRunbook? FindByName(this DbSet<AutomationRunbook> runbooks, AutomationAccount automationAccount, string name)
    {
        return runbooks.FirstOrDefault(x => x.AccountId == automationAccount.Id && x.Name.Equals(name));
    }

    public static AutomationSchedule? FindByName(this DbSet<AutomationSchedule> schedules, AutomationAccount automationAccount, string name)
    {
        return schedules.FirstOrDefault(x => x.AccountId == automationAccount.Id && x.Name.Equals(name));
    }

    /// <summary>
    /// DbContext.Update marks an entity with an unset generated key (for example Id 0) as Added and
    /// one with a set key (for example Id 5) as Modified. Nothing is written until SaveChanges.
    /// </summary>
    public static EntityEntry<T> AddOrUpdate<T>(this AutomationDbContext context, T resource) where T : AutomationEntity
    { 
        return context.Update(resource);
    }

    /// <summary>
    /// A call whose argument is statically typed AutomationAccount binds to this non-generic
    /// overload and goes through the Accounts set.
    /// </summary>
    public static EntityEntry<AutomationAccount> AddOrUpdate(this AutomationDbContext context, AutomationAccount resource)
    {
        return context.Accounts.Update(resource);
    }
    
    /// <summary>
    /// Generic form of FindByName for any AutomationEntity set, with the same account scoping.
    /// </summary>
    public static T? Find<T>(this AutomationDbContext context, AutomationAccount automationAccount, string name) where T : AutomationEntity
    {
        return context.Set<T>().FirstOrDefault(x => x.AccountId == automationAccount.Id && x.Name.Equals(name));
    }

    public static async Task<AutomationVariable> GetVariableAsync(this AutomationDbContext context, int id)
    {
        // FindAsync returns an already tracked instance without a query, so an added but unsaved
        // variable can be found here.
        var variable = await context.Variables.FindAsync(id);
        return variable ?? throw new AzureResourceNotFoundException($"Variable with ID '{id}' not found.");
    }

    public static AutomationRunbook? FindRunbook(this AutomationDbContext context, AutomationAccount automationAccount, string name)
    {
        return context.Runbooks.FindByName(automationAccount, name);
    }

    public static AutomationSchedule? FindSchedule(this AutomationDbContext context, AutomationAccount automationAccount, string name)
    {
        return context.Schedules.FindByName(automationAccount, name);
    }

    public static AutomationRunbook GetRunbook(this AutomationDbContext context, AutomationAccount automationAccount, string name)
    {
        // The error message uses the account's Name, so automationAccount must be non-null. The
        // lookup dereferences it too.
        return context.FindRunbook(automationAccount, name) ?? throw new AzureResourceNotFoundException($"Runbook with name '{name}' not found in Automation Account '{automationAccount.Name}'.");
    }

    public static AutomationSchedule GetSchedule(this AutomationDbContext context, AutomationAccount automationAccount, string name)
    {
        // Same pattern as GetRunbook, applied to schedules.
        return context.FindSchedule(automationAccount, name) ?? throw new AzureResourceNotFoundException($"Schedule with name '{name}' not found in Automation Account '{automationAccount.Name}'.");
    }

    /// <summary>
    /// The database query runs once, when this method is called, and loads every subscription. The
    /// Where is deferred and is re-evaluated over that in-memory list each time the result is
    /// enumerated.
    /// </summary>
    public static IEnumerable<Subscription> GetSubscriptionsManagedBy(this AutomationDbContext context, Models.Automation.Tenant tenant)
    {
        // Run ToList() first to compare in memory because the ManagedByTenants 
        // is stored in a comma delimited string so can't be queried by LINQ
        return context.Subscriptions
            .ToList()
            .Where(x => x.ManagedByTenants.Contains(tenant.TenantId));
    }

    public static AutomationRunbook LoadRunbookContent(this AutomationDbContext context, AutomationRunbook runbook)
    {
        // Loads the Draft and Content references explicitly, because a plain runbook query does
        // not populate these navigations.
        context.Entry(runbook).Reference(r => r.Draft).Load();
        context.Entry(runbook).Reference(r => r.Content).Load();
        // Returns the same instance it was given, now with its navigations filled, so calls can be
        // chained.
        return runbook;
    }
}
