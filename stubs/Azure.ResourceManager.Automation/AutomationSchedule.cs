// Stand-in for the schedule types of the Azure.ResourceManager.Automation package
// (AutomationScheduleResource, AutomationScheduleCollection, AutomationScheduleData,
// AutomationScheduleCreateOrUpdateContent, AutomationSchedulePatch, AutomationAdvancedSchedule and
// its monthly occurrence), kept in the in-process AutomationStore. Nothing runs on a schedule; its
// next run is its start.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationScheduleData : ResourceData, IStoreData<AutomationScheduleData>
    {
        internal AutomationScheduleData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? Description { get; internal set; }

        public DateTimeOffset? StartOn { get; internal set; }

        public DateTimeOffset? ExpireOn { get; internal set; }

        public DateTimeOffset? NextRunOn { get; internal set; }

        public bool? IsEnabled { get; internal set; }

        public BinaryData? Interval { get; internal set; }

        public AutomationScheduleFrequency? Frequency { get; internal set; }

        public string? TimeZone { get; internal set; }

        public AutomationAdvancedSchedule? AdvancedSchedule { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationScheduleData IStoreData<AutomationScheduleData>.Snapshot()
        {
            var copy = (AutomationScheduleData)MemberwiseClone();
            copy.AdvancedSchedule = AdvancedSchedule?.Copy();
            return copy;
        }
    }

    public class AutomationScheduleCollection : ArmCollection
    {
        protected AutomationScheduleCollection()
        {
        }

        internal AutomationScheduleCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil and cancellationToken arguments are not read: the schedule is stored
        /// before the call returns, and the operation comes back already completed. The real
        /// package can return a still-running operation under WaitUntil.Started, and it stops on
        /// cancellation.
        /// </summary>
        public virtual Task<ArmOperation<AutomationScheduleResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string scheduleName, AutomationScheduleCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(scheduleName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("schedules", scheduleName);
            return StoreCalls.Put<AutomationScheduleData, AutomationScheduleResource>(Client, id, existing =>
            {
                var now = AutomationStore.Now;
                return new AutomationScheduleData(id)
                {
                    Description = content.Description,
                    StartOn = content.StartOn,
                    ExpireOn = content.ExpireOn ?? DateTimeOffset.MaxValue,
                    NextRunOn = content.StartOn,
                    IsEnabled = existing?.IsEnabled ?? true,
                    Interval = content.Interval,
                    Frequency = content.Frequency,
                    TimeZone = content.TimeZone,
                    AdvancedSchedule = content.AdvancedSchedule?.Copy(),
                    CreatedOn = existing?.CreatedOn ?? now,
                    LastModifiedOn = now
                };
            }, d => new AutomationScheduleResource(Client, d));
        }

        public virtual Task<Response<AutomationScheduleResource>> GetAsync(string scheduleName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationScheduleData, AutomationScheduleResource>(Client, Id.AppendChildResource("schedules", scheduleName), d => new AutomationScheduleResource(Client, d));

        public virtual AsyncPageable<AutomationScheduleResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationScheduleData, AutomationScheduleResource>(Client, Id, "schedules", d => new AutomationScheduleResource(Client, d));
    }

    public class AutomationScheduleResource : ArmResource
    {
        protected AutomationScheduleResource()
        {
        }

        internal AutomationScheduleResource(ArmClient client, AutomationScheduleData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationScheduleData Data { get; } = null!;

        public virtual Task<Response<AutomationScheduleResource>> UpdateAsync(AutomationSchedulePatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            return StoreCalls.Update<AutomationScheduleData, AutomationScheduleResource>(Client, Id, d =>
            {
                d.IsEnabled = patch.IsEnabled ?? d.IsEnabled;
                d.Description = patch.Description ?? d.Description;
                d.LastModifiedOn = AutomationStore.Now;
            }, d => new AutomationScheduleResource(Client, d));
        }

        /// <summary>
        /// Deletion happens in the store before this returns, so waitUntil and cancellationToken
        /// have no effect here, unlike the real package, which honours both.
        /// </summary>
        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationScheduleCreateOrUpdateContent
    {
        public AutomationScheduleCreateOrUpdateContent(string name, DateTimeOffset startOn, AutomationScheduleFrequency frequency)
        {
            Name = name;
            StartOn = startOn;
            Frequency = frequency;
        }

        public string Name { get; set; }

        public DateTimeOffset StartOn { get; set; }

        public AutomationScheduleFrequency Frequency { get; set; }

        public string? Description { get; set; }

        public DateTimeOffset? ExpireOn { get; set; }

        public BinaryData? Interval { get; set; }

        public string? TimeZone { get; set; }

        public AutomationAdvancedSchedule? AdvancedSchedule { get; set; }
    }

    public class AutomationSchedulePatch
    {
        public string? Name { get; set; }

        public string? Description { get; set; }

        public bool? IsEnabled { get; set; }
    }

    public class AutomationAdvancedSchedule
    {
        public IList<string> WeekDays { get; private set; } = new List<string>();

        public IList<int> MonthDays { get; private set; } = new List<int>();

        public IList<AutomationAdvancedScheduleMonthlyOccurrence> MonthlyOccurrences { get; private set; } =
            new List<AutomationAdvancedScheduleMonthlyOccurrence>();

        internal AutomationAdvancedSchedule Copy() =>
            new()
            {
                WeekDays = WeekDays.ToList(),
                MonthDays = MonthDays.ToList(),
                MonthlyOccurrences = MonthlyOccurrences
                    .Select(o => new AutomationAdvancedScheduleMonthlyOccurrence { Occurrence = o.Occurrence, Day = o.Day })
                    .ToList()
            };
    }

    public class AutomationAdvancedScheduleMonthlyOccurrence
    {
        public int? Occurrence { get; set; }

        public AutomationDayOfWeek? Day { get; set; }
    }
}
