/*
 * Handles automation schedules: writes go to the Azure service, and lookups and change streams
 * read the resource registry. A name-uniqueness check builds on the lookup by name. Write failures
 * come back as failed Results with a create or update message.
 */
using System;
using FluentResults;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using DynamicData;
using Splat;
using System.Linq;
using EnsureThat;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    public sealed class AutomationScheduleService :
        AutomationEntityService<AutomationSchedule>,
        IAutomationScheduleService,
        IEnableLogger
    {
        private readonly IAzureResourceRegistry _registry;

        public AutomationScheduleService(IDbContextFactory<AutomationDbContext> dbContextFactory, IAzureResourceRegistry registry, IAzureService azureService)
            : base(dbContextFactory, azureService)
        {
            // EnsureThat throws if registry is null, so the service cannot be built without a
            // registry.
            _registry = EnsureThat.Ensure.Any.IsNotNull(registry, null);
        }

        public async Task<Result> CreateOrUpdateAsync(AutomationSchedule entity)
        {
            try
            {
                await this.AzureService.CreateOrUpdateAsync(entity);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                // The word is chosen from the Id alone: 0 gives "create" and any other value gives
                // "update".
                string operation = entity.Id == 0 ? "create" : "update";
                return Result.Fail($"Failed to {operation} schedule '{entity.Name}': {ex.Message}");
            }
        }

        public AutomationSchedule FindScheduleByName(AutomationAccount account, string scheduleName)
        {
            // The match needs both the name and the account, so the same name in another account
            // is not found.
            return _registry.FirstOrDefault<AutomationSchedule>(s => s.Name == scheduleName && s.AccountId == account.Id);
        }

        public IObservable<IChangeSet<AutomationSchedule, string>> Connect(Func<AutomationSchedule, bool> predicate)
        {
            return _registry.Connect(predicate);
        }

        public bool IsScheduleNameUnique(AutomationAccount account, string name)
        {
            AutomationSchedule schedule = FindScheduleByName(account, name);
            // A name counts as free when no schedule has it, or when the match is marked
            // DeletedOnPrem; only the first match found is checked.
            return schedule == null || schedule.SyncStatus == SyncStatus.DeletedOnPrem;
        }
    }
}
