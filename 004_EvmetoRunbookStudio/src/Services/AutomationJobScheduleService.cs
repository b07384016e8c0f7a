/*
 * Reads job schedules, schedules and hybrid workers from the in-memory resource registry, and
 * sends job-schedule writes to the Azure service. Lookups and change streams filter registry items
 * by account or runbook id. The write path turns any exception into a failed Result, so callers
 * check the Result instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    public sealed class AutomationJobScheduleService :
        AutomationEntityService<AutomationJobSchedule>,
        IAutomationJobScheduleService
    {
        private IAzureResourceRegistry _registry;

        public AutomationJobScheduleService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
            : base(dbContextFactory, azureService)
        {
            _registry = registry;
        }

        public IObservable<IChangeSet<AutomationJobSchedule, string>> Connect(AutomationRunbook runbook)
        {
            // The stream carries only job schedules whose RunbookId equals the given runbook's Id,
            // keyed by string.
            return _registry.Connect<AutomationJobSchedule>(js => js.RunbookId == runbook.Id);
        }

        public AutomationSchedule FindSchedule(AutomationAccount account, string scheduleName)
        {
            return _registry.FirstOrDefault<AutomationSchedule>(s => s.AccountId == account.Id && s.Name == scheduleName);
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// IAutomationJobScheduleService reference.
        /// </summary>
        IReadOnlyList<string> IAutomationJobScheduleService.ListHosts(AutomationAccount account)
        {
            IReadOnlyList<HybridWorker> workers = _registry.ToList<HybridWorker>(hw => hw.AccountId == account.Id);
            // "Azure" always comes first, so the list is never empty; for example, workers w1 and
            // w2 give ["Azure", "w1", "w2"].
            var hosts = new List<string> { "Azure" };
            hosts.AddRange(workers.Select(hw => hw.Name));
            return hosts.AsReadOnly();
        }

        public IReadOnlyList<AutomationSchedule> ListSchedules(AutomationAccount account)
        {
            return _registry.ToList<AutomationSchedule>(s => s.AccountId == account.Id);
        }

        public async Task<Result> CreateOrUpdateAsync(AutomationJobSchedule jobSchedule)
        {
            try
            {
                await this.AzureService.CreateOrUpdateAsync(jobSchedule);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                // An Id of 0 makes the message say "create"; any other Id makes it say "update".
                string operation = jobSchedule.Id == 0 ? "create" : "update";
                return Result.Fail($"Failed to {operation} job schedule '{jobSchedule.Name}': {ex.Message}");
            }
        }
    }
}
