/*
 * Brings the hybrid runbook worker groups of one Automation account into local HybridWorker rows
 * through a shared synchronizable-entity base. Remote groups are listed from the injected
 * collection, and local rows are filtered by account id. Each new group becomes a row added to the
 * DbContext with status Synchronized. This client defines no remote create, update or delete
 * hooks, and its local update does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Azure.ResourceManager.Automation;

using EnsureThat;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;

using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class HybridWorkerClient :
    SynchronizableEntityClient<HybridWorker, HybridRunbookWorkerGroupData>
{
    private readonly HybridRunbookWorkerGroupCollection _collection;
    private readonly AutomationAccount _account;

    public HybridWorkerClient(
        HybridRunbookWorkerGroupCollection collection,
        AutomationDbContext dbContext,
        AutomationAccount automationAccount) : base(dbContext)
    {
        _account = Ensure.Any.IsNotNull(automationAccount);
        _collection = Ensure.Any.IsNotNull(collection);
    }

    protected override Task CreateLocalAsync(HybridRunbookWorkerGroupData resourceData)
    {
        // A missing credential name is stored as an empty string, and the row is tied to this
        // client's account.
        var resource = new HybridWorker(resourceData.Name)
        {
            ResourceId = resourceData.Id.ToString(),
            CredentialName = resourceData.CredentialName ?? string.Empty,
            SyncStatus = SyncStatus.Synchronized,
            AccountId = _account.Id
        };

        DbContext.HybridWorkers.Add(resource);
        return Task.CompletedTask;
    }

    protected override async Task<List<HybridWorker>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        return await DbContext.HybridWorkers
            .Where(w => w.AccountId == _account.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    protected override async Task<List<HybridRunbookWorkerGroupData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
    {
        // Pages through every worker group in the collection and keeps only their data objects.
        return await _collection
            .GetAllAsync(cancellationToken: cancellationToken)
            .Select(a => a.Data)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// This is a no-op: an existing row keeps its stored name, credential name and status even if
    /// the group changed in the cloud.
    /// </summary>
    protected override Task UpdateLocalAsync(HybridRunbookWorkerGroupData resourceData, HybridWorker entity)
    {
        return Task.CompletedTask;
    }
}
