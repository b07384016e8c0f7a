using System.Reactive.Concurrency;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Credential lookups use the in-memory registry. Connections depend on credentials being present
/// there after a sync.
/// </summary>
public sealed class AutomationCredentialService : AutomationEntityService<AutomationCredential>, IAutomationCredentialService {
    private readonly IAzureResourceRegistry _registry;

    public AutomationCredentialService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
    : base(dbContextFactory, azureService) {
        _registry = Ensure.Any.IsNotNull(registry);
    }

    /// <summary>
    /// Checks whether a credential with the specified name already exists in the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="name">The credential name to check for existence</param>
    /// <returns>True if no credential with that name exists or it was deleted locally, false otherwise</returns>
    public bool IsCredentialNameUnique(AutomationAccount account, string name) {
        // The check uses FindCredentialByName; FindByName has the same predicate, so either gives
        // the same answer.
        var credential = FindCredentialByName(account, name);
        // A credential marked DeletedOnPrem frees its name for reuse before remote deletion
        // completes.
        return credential == null ||
               credential.SyncStatus == SyncStatus.DeletedOnPrem;
    }

    /// <summary>
    /// Retrieves all credentials from the database for a specific account
    /// </summary>
    /// <param name="account">The automation account to retrieve credentials for</param>
    /// <returns>An observable sequence of <see cref="AutomationCredential"/> instances</returns>
    public IObservable<IChangeSet<AutomationCredential, string>> Connect(AutomationAccount account) {
        return _registry.Connect<AutomationCredential>(v => v.AccountId == account.Id);
    }

    /// <summary>
    /// Retrieves all credentials from the database
    /// </summary>
    /// <returns>An observable sequence of <see cref="AutomationCredential"/> instances</returns>
    public IObservable<IChangeSet<AutomationCredential, string>> Connect(Func<AutomationCredential, bool>? predicate = null) {
        predicate ??= _ => true;

        // The generic type is inferred from the predicate, which is a Func of
        // AutomationCredential, so this matches the explicit form used elsewhere.
        return _registry.Connect(predicate);
    }

    /// <summary>
    /// Finds a specific credential by name for the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="name">The credential name to find</param>
    /// <returns>The credential instance if found, null otherwise</returns>
    public AutomationCredential? FindByName(AutomationAccount account, string name) {
        return _registry.FirstOrDefault<AutomationCredential>(c =>
            c.AccountId == account.Id &&
            c.Name == name);
    }

    public async Task<Result> CreateOrUpdateAsync(AutomationCredential entity) {
        try {
            await AzureService.CreateOrUpdateAsync(entity);
            return Result.Ok();
        }
        catch (Exception ex) {
            // Id 0 only decides whether the message says create or update.
            var verb = entity.Id == 0 ? "create" : "update";
            // Exceptions are turned into failed Results that carry only the exception message.
            return Result.Fail($"Failed to {verb} credential '{entity.Name}': {ex.Message}");
        }
    }

    /// <summary>
    /// Finds a specific credential by name for the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="credentialName">The credential name to find</param>
    /// <returns>The credential instance if found, null otherwise</returns>
    public AutomationCredential? FindCredentialByName(AutomationAccount account, string credentialName) {
        return _registry.FirstOrDefault<AutomationCredential>(c =>
            c.AccountId == account.Id &&
            c.Name == credentialName);
    }
}
