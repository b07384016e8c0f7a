// Stand-in for the job schedule types of the Azure.ResourceManager.Automation package
// (AutomationJobScheduleResource, AutomationJobScheduleCollection, AutomationJobScheduleData,
// AutomationJobScheduleCreateOrUpdateContent and the schedule and runbook association properties),
// kept in the in-process AutomationStore. A job schedule needs its schedule and its runbook (404
// without); creating one again under the same id replaces it.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationJobScheduleData : ResourceData, IStoreData<AutomationJobScheduleData>
    {
        internal AutomationJobScheduleData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public Guid? JobScheduleId { get; internal set; }

        public string? ScheduleName { get; internal set; }

        public string? RunbookName { get; internal set; }

        public string? RunOn { get; internal set; }

        public IReadOnlyDictionary<string, string> Parameters => ParameterValues;

        internal Dictionary<string, string> ParameterValues { get; set; } = [];

        AutomationJobScheduleData IStoreData<AutomationJobScheduleData>.Snapshot()
        {
            var copy = (AutomationJobScheduleData)MemberwiseClone();
            copy.ParameterValues = new Dictionary<string, string>(ParameterValues);
            return copy;
        }
    }

    public class AutomationJobScheduleCollection : ArmCollection
    {
        protected AutomationJobScheduleCollection()
        {
        }

        internal AutomationJobScheduleCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        public virtual Task<ArmOperation<AutomationJobScheduleResource>> CreateOrUpdateAsync(WaitUntil waitUntil, Guid jobScheduleId, AutomationJobScheduleCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(content);
            var id = IdOf(jobScheduleId);
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                var schedule = store.FindChild(Id, "schedules", content.Schedule.Name);
                var runbook = store.FindChild(Id, "runbooks", content.Runbook.Name);
                return StoreCalls.Put<AutomationJobScheduleData, AutomationJobScheduleResource>(Client, id, _ => new AutomationJobScheduleData(id)
                {
                    JobScheduleId = jobScheduleId,
                    ScheduleName = schedule.Data.Name,
                    RunbookName = runbook.Data.Name,
                    RunOn = content.RunOn,
                    ParameterValues = new Dictionary<string, string>(content.Parameters)
                }, d => new AutomationJobScheduleResource(Client, d));
            }
        }

        public virtual Task<Response<AutomationJobScheduleResource>> GetAsync(Guid jobScheduleId, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationJobScheduleData, AutomationJobScheduleResource>(Client, IdOf(jobScheduleId), d => new AutomationJobScheduleResource(Client, d));

        public virtual AsyncPageable<AutomationJobScheduleResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationJobScheduleData, AutomationJobScheduleResource>(Client, Id, "jobSchedules", d => new AutomationJobScheduleResource(Client, d));

        private ResourceIdentifier IdOf(Guid jobScheduleId) => Id.AppendChildResource("jobSchedules", jobScheduleId.ToString("D"));
    }

    public class AutomationJobScheduleResource : ArmResource
    {
        protected AutomationJobScheduleResource()
        {
        }

        internal AutomationJobScheduleResource(ArmClient client, AutomationJobScheduleData data) : base(client, data.Id)
        {
            Data = data;
        }

        /// <summary>
        /// An instance made by the protected constructor gives null here, and this stub has no
        /// HasData. In the package, Data throws InvalidOperationException until the instance has
        /// data from Get.
        /// </summary>
        public virtual AutomationJobScheduleData Data { get; } = null!;

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class ScheduleAssociationProperty
    {
        public string? Name { get; set; }
    }

    public class RunbookAssociationProperty
    {
        public string? Name { get; set; }
    }

    public class AutomationJobScheduleCreateOrUpdateContent
    {
        /// <summary>
        /// This stub takes null arguments as they are. The package's constructor throws
        /// ArgumentNullException for a null schedule or runbook.
        /// </summary>
        public AutomationJobScheduleCreateOrUpdateContent(ScheduleAssociationProperty schedule, RunbookAssociationProperty runbook)
        {
            Schedule = schedule;
            Runbook = runbook;
        }

        public ScheduleAssociationProperty Schedule { get; set; }

        public RunbookAssociationProperty Runbook { get; set; }

        public string? RunOn { get; set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}
