using System.Reactive.Concurrency;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Certificate queries go to the in-memory resource registry rather than the database. Create,
/// update and delete go through the Azure service.
/// </summary>
public sealed class AutomationCertificateService : AutomationEntityService<AutomationCertificate>, IAutomationCertificateService, Splat.IEnableLogger {
    private readonly IAzureResourceRegistry _registry;

    public AutomationCertificateService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
    : base(dbContextFactory, azureService) {
        _registry = Ensure.Any.IsNotNull(registry);
    }

    /// <summary>
    /// Checks whether a certificate with the specified name already exists in the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="name">The certificate name to check for existence</param>
    /// <returns>True if no certificate with that name exists or it was deleted locally, false otherwise</returns>
    public bool IsCertificateNameUnique(AutomationAccount account, string name) {
        // Names are matched with exact, case-sensitive string equality, and only within the given
        // account.
        var cert = FindCertificateByName(account, name);
        // A record marked DeletedOnPrem does not block reuse of its name. This lets a user
        // recreate a certificate that is pending deletion.
        return cert == null ||
               cert.SyncStatus == SyncStatus.DeletedOnPrem;
    }

    /// <summary>
    /// Retrieves all certificates from the database for a specific account
    /// </summary>
    /// <param name="account">The automation account to retrieve certificates for</param>
    /// <returns>An observable sequence of <see cref="AutomationCertificate"/> instances</returns>
    public IObservable<IChangeSet<AutomationCertificate, string>> Connect(AutomationAccount account) {
        // The account is captured by the predicate, so a filter built for one account keeps
        // comparing against that account's Id.
        return _registry.Connect<AutomationCertificate>(v => v.AccountId == account.Id);
    }

    /// <summary>
    /// Retrieves all certificates from the database
    /// </summary>
    /// <returns>An observable sequence of <see cref="AutomationCertificate"/> instances</returns>
    public IObservable<IChangeSet<AutomationCertificate, string>> Connect(Func<AutomationCertificate, bool>? predicate = null) {
        // A null predicate becomes match-all, so callers can omit it to observe every account's
        // certificates.
        predicate ??= _ => true;

        return _registry.Connect<AutomationCertificate>(predicate);
    }

    public async Task<Result> CreateOrUpdateAsync(AutomationCertificate entity) {
        try {
            await AzureService.CreateOrUpdateAsync(entity);

            return Result.Ok();
        }
        catch (Exception ex) {
            // Id 0 is taken to mean the entity has never been stored locally. It only changes the
            // wording of the error message, not the operation.
            var verb = entity.Id == 0 ? "create" : "update";
            // Any exception from the Azure call becomes a failed Result. Callers get a message
            // rather than an exception, and the exception type and stack trace are lost.
            return Result.Fail($"Failed to {verb} certificate '{entity.Name}': {ex.Message}");
        }
    }

    /// <summary>
    /// Finds a specific certificate by name for the given account
    /// </summary>
    /// <param name="account">The automation account to search within</param>
    /// <param name="name">The certificate name to find</param>
    /// <returns>The certificate instance if found, null otherwise</returns>
    public AutomationCertificate? FindCertificateByName(AutomationAccount account, string name) {
        return _registry.FirstOrDefault<AutomationCertificate>(c =>
            c.AccountId == account.Id &&
            c.Name == name);
    }
}
