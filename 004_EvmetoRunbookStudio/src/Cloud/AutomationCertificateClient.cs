/*
 * Keeps the local database copy of one Automation account's certificates in line with the Azure
 * certificate collection, using the DbContext and Account supplied through the base class. Remote
 * methods call Azure first and only then copy the returned data onto a database entity, so a
 * failed Azure call leaves local rows untouched. Local methods add or change tracked entities but
 * never call SaveChanges, so persisting the changes is left to the caller.
 */
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AutomationCertificateClient :
    AutomationEntityClient<AutomationCertificate, AutomationCertificateData>
{
    /// <summary>
    /// Azure-side certificate collection used by every remote call; resources in it are addressed
    /// by the entity's Name.
    /// </summary>
    private readonly AutomationCertificateCollection _collection;

    public AutomationCertificateClient(
        AutomationCertificateCollection collection,
        AutomationDbContext dbContext,
        AutomationAccount account) : base(dbContext, account)
    {
        // Rejects a null collection when the client is built rather than on the first remote call.
        _collection = EnsureThat.Ensure.Any.IsNotNull(collection);
    }

    protected override Task CreateLocalAsync(AutomationCertificateData resourceData)
    {
        // Builds a new entity for this account from the remote data and only queues it in the
        // context, so no awaiting is needed.
        var cert = resourceData.CreateEntity(Account);
        DbContext.Certificates.Add(cert);
        return Task.CompletedTask;
    }

    protected override async Task<AutomationCertificate> CreateRemoteAsync(AutomationCertificate entity)
    {
        var content = entity.GetCreateOrUpdateContent();
        // WaitUntil.Completed waits for the long-running operation to finish, so response.Value
        // holds the final resource data.
        var response = await _collection.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, entity.Name, content)
            .ConfigureAwait(false);

        // only update entity after successful creation
        // check if record id is not set yet -> this AutomationCertificate instance was not created previously
        if (entity.Id == 0)
        {
            // Copies cloud fields and the Synchronized status onto the entity before Add, so the
            // queued insert carries them.
            response.Value.Data.UpdateEntity(entity);

            DbContext.Certificates.Add(entity);
            return entity;
        }

        // For an existing record, loads the context's own instance so the copied values are
        // applied to the entity the context tracks.
        var entityFromDb = await GetCertificateAsync(entity.Id).ConfigureAwait(false);

        response.Value.Data.UpdateEntity(entityFromDb);
        return entityFromDb;
    }

    protected override async Task DeleteRemoteAsync(AutomationCertificate entity)
    {
        var item = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
        // WaitUntil.Started returns once Azure accepts the delete, without waiting for it to
        // finish.
        await item.Value.DeleteAsync(global::Azure.WaitUntil.Started).ConfigureAwait(false);
    }

    protected override async Task<List<AutomationCertificate>> GetLocalItemsAsync(CancellationToken cancellationToken)
    {
        // Filters by the account's Id so certificates belonging to other accounts are never
        // returned.
        return await DbContext
            .Certificates
            .Where(v => v.AccountId == Account.Id)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    protected override async Task<List<AutomationCertificateData>> GetRemoteItemsAsync(
        CancellationToken cancellationToken)
    {
        // Reads every page of the remote listing and keeps only each resource's data.
        return await _collection
            .GetAllAsync(cancellationToken)
            .Select(x => x.Data)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    protected override async Task<AutomationCertificateData> GetResourceDataAsync(string name)
    {
        var response = await _collection.GetAsync(name).ConfigureAwait(false);
        return response.Value.Data;
    }

    protected override async Task UpdateLocalAsync(int id, AutomationCertificateData resourceData)
    {
        var cert = await GetCertificateAsync(id).ConfigureAwait(false);

        // ModificationTime changes depending on the client type -> REST (e.g. azure web portal) vs RBS (SDK)
        resourceData.UpdateEntity(cert);
    }

    protected override async Task<AutomationCertificate> UpdateRemoteAsync(AutomationCertificate entity)
    {
        var patch = entity.GetPatch();
        var response = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
        var cert = response.Value;
        var certResponse = await cert.UpdateAsync(patch).ConfigureAwait(false);

        // return an entity contained in a cache so ctx can correctly update it
        var entityFromDb = await GetCertificateAsync(entity.Id).ConfigureAwait(false);
        // Local edits are copied first and the Azure response second, so fresher cloud values win
        // over stale ones from the passed entity.
        DbContext.Entry(entityFromDb).CurrentValues.SetValues(entity);
        certResponse.Value.Data.UpdateEntity(entityFromDb);
        return entityFromDb;
    }

    private async Task<AutomationCertificate> GetCertificateAsync(int id)
    {
        // FindAsync returns an already tracked instance when one exists; if no row has this id, it
        // throws instead of returning null.
        return await DbContext.Certificates.FindAsync(id).ConfigureAwait(false) ??
               throw new RunbookStudioException($"Certificate with ID {id} not found.");
    }
}
