/*
 * Copies every kind of Azure Automation object for one account from Azure Resource Manager into
 * the local EF Core database. SynchronizeAsync runs the per-kind helpers in two waves, each
 * awaited with Task.WhenAll. Each helper opens its own DbContext from the factory, gives a
 * per-kind client the account's ARM collection together with that context and the account model,
 * then saves. The helpers share only the ARM client, the account and the context factory. An
 * exception from any helper, for example from SaveChangesAsync, comes out of the awaited WhenAll
 * instead of being turned into a failed Result.
 */
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using FluentResults;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Bound to a single account for its lifetime, so one instance synchronizes exactly that account.
/// </summary>
internal sealed class AutomationAccountSynchronizer : Splat.IEnableLogger {
    private readonly ArmClient _armClient;
    /// <summary>
    /// Supplies the ResourceId for ARM lookups and is passed to every client so that synced rows
    /// can be tied to this account.
    /// </summary>
    private readonly AutomationAccount _account;
    /// <summary>
    /// A factory is used instead of a single context so that each concurrent helper gets its own
    /// context, since a DbContext must not be used by several operations at once.
    /// </summary>
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;

    public AutomationAccountSynchronizer(ArmClient armClient, AutomationAccount account, IDbContextFactory<AutomationDbContext> dbContextFactory) {
        _armClient = armClient;
        _account = account;
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Syncs all remote objects to the local database
    /// Should not be called directly; this is called by the Automation Account service
    /// </summary>
    public async Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default) {
        // The credential sync needs to run first as the connection sync references
        // those records. Otherwise, connections won't sync a second time if the creds
        // haven't synced yet

        // Have to split into two, due to limitations with SQLite
        // Sync won't work if multiple database updates are run at once
        var independentResults = await Task.WhenAll(
            SynchronizeCertificates(cancellationToken),
            SynchronizeConnectionTypes(cancellationToken),
            SynchronizeCredentials(cancellationToken),
            SynchronizeHybridWorkers(cancellationToken),
            SynchronizeSchedules(cancellationToken),
            SynchronizeVariables(cancellationToken),
            SynchronizeRunbooks(cancellationToken));

        // Starts only after all seven first-wave tasks have finished, including their saves, so
        // rows written in the first wave are already in the database when these three run.
        var dependentResults = await Task.WhenAll(
            SynchronizeConnections(cancellationToken),
            SynchronizeJobSchedules(cancellationToken),
            SynchronizeWebhooks(cancellationToken));

        // Holds the seven first-wave results followed by the three second-wave results, ten in
        // all.
        ResultBase[] results = [.. independentResults, .. dependentResults];

        // The merged result fails if any of the ten failed and gathers all of their errors.
        return Result.Merge(results);
    }

    private AutomationAccountResource GetAutomationAccountResource(AutomationAccount account) {
        // Parse throws if ResourceId is not a well-formed ARM identifier, and that exception
        // escapes from whichever helper calls this.
        var id = global::Azure.Core.ResourceIdentifier.Parse(account.ResourceId);
        // Builds a resource handle from the id. Each helper calls this separately and gets its own
        // handle.
        return _armClient.GetAutomationAccountResource(id);
    }

    private async Task<Result> SynchronizeCertificates(CancellationToken cancellationToken) {
        // The context is disposed when the helper returns, which is after the save below.
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationCertificateClient(
                    GetAutomationAccountResource(_account).GetAutomationCertificates(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        // This save runs even when the client returned a failed Result, so any changes the client
        // tracked before failing are still written.
        await dbContext.SaveChangesAsync(cancellationToken);
        // The client's Result is returned unchanged. The save only affects the outcome if it
        // throws.
        return result;
    }

    /// <summary>
    /// Runs in the second wave because its client relies on credential rows that were saved in the
    /// first wave.
    /// </summary>
    private async Task<Result> SynchronizeConnections(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationConnectionClient(
                    GetAutomationAccountResource(_account).GetAutomationConnections(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        // The save happens before this task completes, so the outer WhenAll sees connection rows
        // as already written.
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    private async Task<Result> SynchronizeConnectionTypes(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationConnectionTypeClient(
                    GetAutomationAccountResource(_account).GetAutomationConnectionTypes(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    private async Task<Result> SynchronizeCredentials(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationCredentialClient(
                    GetAutomationAccountResource(_account).GetAutomationCredentials(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    /// <summary>
    /// The ARM collection passed here holds hybrid runbook worker groups, not individual workers.
    /// </summary>
    private async Task<Result> SynchronizeHybridWorkers(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new HybridWorkerClient(
                        GetAutomationAccountResource(_account).GetHybridRunbookWorkerGroups(),
                        dbContext,
                        _account)
                    .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    /// <summary>
    /// Runs in the second wave, after the runbook and schedule helpers have saved their rows.
    /// </summary>
    private async Task<Result> SynchronizeJobSchedules(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationJobScheduleClient(
                    GetAutomationAccountResource(_account).GetAutomationJobSchedules(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    /// <summary>
    /// Runs in the first wave, alongside six other helpers that each have their own context.
    /// </summary>
    private async Task<Result> SynchronizeRunbooks(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationRunbookClient(
                    GetAutomationAccountResource(_account).GetAutomationRunbooks(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    private async Task<Result> SynchronizeSchedules(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationScheduleClient(
                    GetAutomationAccountResource(_account).GetAutomationSchedules(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    private async Task<Result> SynchronizeVariables(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationVariableClient(
                    GetAutomationAccountResource(_account).GetAutomationVariables(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        // Same save rule as the other helpers: it runs regardless of the client's Result.
        await dbContext.SaveChangesAsync(cancellationToken);
        return result;
    }

    /// <summary>
    /// Runs in the second wave together with connections and job schedules.
    /// </summary>
    private async Task<Result> SynchronizeWebhooks(CancellationToken cancellationToken) {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var result = await new AutomationWebhookClient(
                    GetAutomationAccountResource(_account).GetAutomationWebhooks(),
                    dbContext,
                    _account)
            .SynchronizeAsync(cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);
        // A failure returned here is merged with the other nine results and does not stop the
        // sibling tasks.
        return result;
    }
}
