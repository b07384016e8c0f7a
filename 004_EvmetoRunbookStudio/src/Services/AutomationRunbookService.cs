/*
 * Serves runbooks by combining three sources. Listing, lookup by name and host listing query the
 * database directly through contexts from the base class. Change streams come from the resource
 * registry. Publish, start, update and draft upload are handed to the Azure service. Update and
 * upload catch exceptions and return a failed Result. Publish and start return the Azure service's
 * Result as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Services
{
    public sealed class AutomationRunbookService :
        AutomationEntityService<AutomationRunbook>,
        IAutomationRunbookService
    {
        private IAzureResourceRegistry _registry;

        public AutomationRunbookService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry resourceRegistry, IAzureService azureService)
            : base(dbContextFactory, azureService)
        {
            _registry = resourceRegistry;
        }

        public IReadOnlyList<AutomationRunbook> ListRunbooks(AutomationAccount account)
        {
            // The context is disposed when the method returns, so ToList runs the query first;
            // AsNoTracking returns runbooks that no context tracks.
            using var context = CreateDbContext();
            return context.Runbooks
                .AsNoTracking()
                .Where(rb => rb.AccountId == account.Id)
                .ToList()
                .AsReadOnly();
        }

        public IObservable<IChangeSet<AutomationRunbook, string>> Connect(Func<AutomationRunbook, bool> predicate)
        {
            return _registry.Connect(predicate);
        }

        /// <summary>
        /// Returns null when no runbook in the account has that name.
        /// </summary>
        public AutomationRunbook FindByName(AutomationAccount account, string runbookName, bool includeDraft = false, bool ignoreAutoInclude = false)
        {
            IQueryable<AutomationRunbook> queryable = CreateDbContext().Runbooks.AsQueryable();
            if (includeDraft)
            {
                // The Draft navigation is loaded only when the caller asks for it.
                queryable = queryable.Include(rb => rb.Draft);
            }
            if (ignoreAutoInclude)
            {
                // IgnoreAutoIncludes stops navigations that the model marks for automatic loading;
                // the explicit Draft include added above still applies.
                queryable = queryable.IgnoreAutoIncludes();
            }
            return queryable.FirstOrDefault(rb => rb.AccountId == account.Id && rb.Name == runbookName);
        }

        public async Task<AutomationRunbook> FindByNameAsync(AutomationAccount account, string runbookName, bool includeDraft = false, bool ignoreAutoInclude = false)
        {
            // The context is disposed asynchronously on exit, and the query is untracked, so the
            // returned runbook is detached.
            await using AutomationDbContext context = await CreateDbContextAsync();
            IQueryable<AutomationRunbook> queryable = context.Runbooks.AsNoTracking().AsQueryable();
            if (includeDraft)
            {
                queryable = queryable.Include(rb => rb.Draft);
            }
            if (ignoreAutoInclude)
            {
                queryable = queryable.IgnoreAutoIncludes();
            }
            return await queryable.FirstOrDefaultAsync(rb => rb.AccountId == account.Id && rb.Name == runbookName);
        }

        public async Task<Result> PublishAsync(AutomationRunbook runbook)
        {
            // The Azure service's Result is returned without change, so no exception handling is
            // added here.
            return await this.AzureService.PublishAsync(runbook);
        }

        public async Task<Result<AutomationRunbookJob>> StartRunbookAsync(AutomationRunbook runbook, string runOn, IDictionary<string, string> parameters, System.Threading.CancellationToken cancellationToken = default)
        {
            // runOn names the host to run on, for example "Azure" or a hybrid worker name from
            // ListHosts; the token is passed on to the Azure service.
            return await this.AzureService.StartRunbookJobAsync(runbook, runOn, parameters, cancellationToken);
        }

        public IReadOnlyList<string> ListHosts(AutomationRunbook runbook)
        {
            using var context = base.CreateDbContext();
            // Unlike the job schedule service, hosts here come from the database and not from the
            // registry; only worker names are selected.
            IQueryable<string> queryable = context.HybridWorkers
                .AsNoTracking()
                .Where(hw => hw.AccountId == runbook.AccountId)
                .Select(hw => hw.Name);
            var list = new List<string> { "Azure" };
            // AddRange enumerates the query here, while the context from the using declaration is
            // still open.
            list.AddRange(queryable);
            return list.AsReadOnly();
        }

        public async Task<Result> UpdateAsync(AutomationRunbook runbook)
        {
            try
            {
                await this.AzureService.UpdateAsync(runbook);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, with no operation name or runbook name
                // added.
                return Result.Fail(ex.Message);
            }
        }

        public async Task<Result> UploadDraftAsync(AutomationRunbook runbook)
        {
            try
            {
                await this.AzureService.UploadRunbookDraftAsync(runbook);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// This overload fixes the filter to runbooks whose AccountId equals the account's Id.
        /// </summary>
        public IObservable<IChangeSet<AutomationRunbook, string>> Connect(AutomationAccount account)
        {
            return _registry.Connect<AutomationRunbook>(rb => rb.AccountId == account.Id);
        }
    }
}
