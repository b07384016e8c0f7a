/*
 * Keeps the Azure Automation credentials of one account in step with the local database through
 * the create, delete, get, pull and push hooks of the base entity client. Remote calls go through
 * the injected credential collection. Local changes go through the EF Core context, and each
 * credential row is tagged with the account's ID. None of these methods call SaveChanges, so
 * entities they add or change stay pending in the context after they return.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud
{
    public sealed class AutomationCredentialClient : AutomationEntityClient<AutomationCredential, AutomationCredentialData>
    {
        private readonly AutomationCredentialCollection _collection;

        public AutomationCredentialClient(AutomationCredentialCollection collection, AutomationDbContext dbContext, AutomationAccount account) : base(dbContext, account)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        #region CREATE methods

        /// <summary>
        /// Builds a new entity from cloud data and tracks it for insertion under the current
        /// account. Nothing here awaits, so a completed task is returned.
        /// </summary>
        protected override Task CreateLocalAsync(AutomationCredentialData resourceData)
        {
            var entity = resourceData.CreateEntity();

            entity.AccountId = Account.Id;

            DbContext.Credentials.Add(entity);

            return Task.CompletedTask;
        }

        /// <summary>
        /// FindAsync checks entities already tracked by the context before it queries, so a row
        /// added or changed earlier in the same context is found. A missing ID throws a
        /// RunbookStudioException instead of returning null.
        /// </summary>
        private async Task<AutomationCredential> GetCredentialAsync(int id)
        {
            return await DbContext.Credentials.FindAsync(id).ConfigureAwait(false) ??
                throw new RunbookStudioException($"Credential with ID {id} not found.");
        }

        protected override async Task<AutomationCredential> CreateRemoteAsync(AutomationCredential entity)
        {
            var credentialData = entity.GetCreateOrUpdateContent();

            // WaitUntil.Completed waits for Azure to finish, so the returned data carries the
            // server's resource ID and timestamps.
            var operation = await _collection.CreateOrUpdateAsync(global::Azure.WaitUntil.Completed, entity.Name, credentialData).ConfigureAwait(false);

            var resource = operation.Value;

            // An ID of 0 marks an entity that has not been stored yet, so the cloud result is
            // written onto it and the entity is added. Otherwise the stored row is reloaded,
            // updated and returned in place of the argument.
            if (entity.Id == 0)
            {
                resource.Data.UpdateEntity(entity);
                DbContext.Credentials.Add(entity);

                return entity;
            }

            var localCredential = await GetCredentialAsync(entity.Id).ConfigureAwait(false);

            resource.Data.UpdateEntity(localCredential);

            return localCredential;
        }
        #endregion CREATE methods

        #region DELETE methods

        protected override async Task DeleteRemoteAsync(AutomationCredential entity)
        {
            var credential = await _collection.GetAsync(entity.Name).ConfigureAwait(false);

            // WaitUntil.Started returns as soon as Azure accepts the delete, without waiting for
            // it to finish.
            await credential.Value.DeleteAsync(global::Azure.WaitUntil.Started).ConfigureAwait(false);
        }

        #endregion DELETE methods

        #region GET methods

        protected override async Task<List<AutomationCredential>> GetLocalItemsAsync(CancellationToken cancellationToken)
        {
            // The account filter leaves out credentials that belong to other accounts in the same
            // table.
            return await DbContext.Credentials.Where(v => v.AccountId == Account.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        protected override async Task<List<AutomationCredentialData>> GetRemoteItemsAsync(CancellationToken cancellationToken)
        {
            return await _collection.GetAllAsync(cancellationToken).Select(x => x.Data).ToListAsync(cancellationToken).ConfigureAwait(false);
        }
        #endregion GET methods

        #region PULL methods
        protected override async Task<global::Azure.ResourceManager.Automation.AutomationCredentialData> GetResourceDataAsync(string name)
        {
            var automationCredential = await _collection.GetAsync(name).ConfigureAwait(false);

            return automationCredential.Value.Data;
        }

        protected override async Task UpdateLocalAsync(int id, AutomationCredentialData resourceData)
        {
            var entity = await GetCredentialAsync(id).ConfigureAwait(false);

            resourceData.UpdateEntity(entity);
        }
        #endregion PULL methods

        #region PUSH methods

        protected override async Task<AutomationCredential> UpdateRemoteAsync(AutomationCredential entity)
        {
            var patch = entity.GetPatch();

            var automationResource = await _collection.GetAsync(entity.Name).ConfigureAwait(false);
            var data = await automationResource.Value.UpdateAsync(patch).ConfigureAwait(false);

            var automationCredential = await GetCredentialAsync(entity.Id).ConfigureAwait(false);
            // Copies the caller's values onto the tracked row first, so that the next step can
            // overwrite the Azure-sourced fields and the cloud values win where both set them.
            DbContext.Entry(automationCredential).CurrentValues.SetValues(entity);
            data.Value.Data.UpdateEntity(automationCredential);
            return automationCredential;
        }

        #endregion PUSH methods
    }
}
