/*
 * Serves webhooks: create and update go to Azure through the inherited AzureService, and URI
 * generation is delegated to it. Host lists, name lookups and change streams read the in-memory
 * resource registry. Name uniqueness is checked within the runbook's account, while Connect
 * filters by runbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services;

public sealed class AutomationWebhookService : AutomationEntityService<AutomationWebhook>, IAutomationWebhookService
{
    private readonly IAzureResourceRegistry _registry;

    public AutomationWebhookService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
        : base(dbContextFactory, azureService)
    {
        _registry = Ensure.That(registry).IsNotNull();
    }

    #region IAutomationWebhookService Members
    /// <inheritdoc />
    public async Task<Result> CreateOrUpdateAsync(AutomationWebhook entity)
    {
        try
        {
            await AzureService.CreateOrUpdateAsync(entity);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            // As in the variable service, an Id of 0 selects create in the message and any other
            // Id selects update.
            var operation = entity.Id == 0 ? "create" : "update";
            return Result.Fail($"Failed to {operation} webhook '{entity.Name}': {ex.Message}");
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<string> ListsHosts(AutomationRunbook runbook)
    {
        // Only hybrid workers of the runbook's account are listed, with Azure always first; an
        // account with worker w1 yields Azure, w1. The list is returned wrapped read-only.
        var hybridWorkers = _registry.ToList<HybridWorker>(hw => hw.AccountId == runbook.AccountId);

        var hostNames = hybridWorkers.Select(hw => hw.Name);

        var hosts = new List<string> { "Azure" };
        hosts.AddRange(hostNames);

        return new ReadOnlyCollection<string>(hosts);
    }

    /// <inheritdoc />
    public bool IsWebhookNameUnique(AutomationRunbook runbook, string name)
    {
        // Looks the name up across the runbook's whole account, not just this runbook; a first
        // match marked DeletedOnPrem still counts as free.
        var webhook = FindWebhookByName(runbook.Account, name);
        return webhook == null || webhook.SyncStatus == SyncStatus.DeletedOnPrem;
    }

    /// <inheritdoc />
    public async Task<Result<Uri>> GetWebhookUriAsync(AutomationAccount account)
    {
        return await AzureService.GenerateUriWebhookAsync(account);
    }

    public IObservable<IChangeSet<AutomationWebhook, string>> Connect(AutomationRunbook runbook)
    {
        // Emits change sets only for webhooks attached to this runbook.
        return _registry.Connect<AutomationWebhook>(wh => wh.RunbookId == runbook.Id);
    }

    public AutomationWebhook? FindWebhookByName(AutomationAccount account, string name)
    {
        return _registry.FirstOrDefault<AutomationWebhook>(wh => wh.AccountId == account.Id && wh.Name == name);
    }

    #endregion
}
