/*
 * Serves automation variables: create and update go to Azure through the inherited AzureService,
 * while lookups and change streams read the in-memory resource registry. The registry is filtered
 * by account or by a caller's predicate. Name uniqueness is judged from whatever the registry
 * holds at the time of the call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

public sealed class AutomationVariableService : AutomationEntityService<AutomationVariable>, IAutomationVariableService
{
    private readonly IAzureResourceRegistry _registry;

    public AutomationVariableService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
        : base(dbContextFactory, azureService)
    {
        _registry = Ensure.That(registry).IsNotNull();
    }

    #region IAutomationVariableService Members
    /// <inheritdoc />
    public async Task<Result> CreateOrUpdateAsync(AutomationVariable entity)
    {
        try
        {
            await AzureService.CreateOrUpdateAsync(entity);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            // An Id of 0 selects the word create. For example, a new variable named Path fails
            // with Failed to create variable 'Path': followed by the exception message.
            var operation = entity.Id == 0 ? "create" : "update";
            return Result.Fail($"Failed to {operation} variable '{entity.Name}': {ex.Message}");
        }
    }

    /// <inheritdoc />
    public AutomationVariable FindVariableByName(AutomationAccount account, string name)
    {
        return _registry.FirstOrDefault<AutomationVariable>(c => c.AccountId == account.Id && c.Name == name);
    }

    /// <inheritdoc />
    public bool IsVariableNameUnique(AutomationAccount account, string name)
    {
        var variable = FindVariableByName(account, name);
        // A name counts as free when no variable in the account has it, or when the first match
        // found is marked DeletedOnPrem.
        return variable == null || variable.SyncStatus == SyncStatus.DeletedOnPrem;
    }

    public IObservable<IChangeSet<AutomationVariable, string>> Connect(AutomationAccount account)
    {
        return _registry.Connect<AutomationVariable>(v => v.AccountId == account.Id);
    }

    /// <summary>
    /// With no predicate, every variable in the registry passes, across all accounts.
    /// </summary>
    public IObservable<IChangeSet<AutomationVariable, string>> Connect(Func<AutomationVariable, bool> predicate = null)
    {
        return _registry.Connect(predicate ?? (_ => true));
    }
    #endregion
}
