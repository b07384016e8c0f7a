// Stand-in for the job types of the Azure.ResourceManager.Automation package (AutomationJobResource,
// AutomationJobCollection, AutomationJobData, AutomationJobCreateOrUpdateContent, AutomationJobStream).
// A job is recorded in the in-process AutomationStore with its status moves; it is not executed.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationJobCollection : ArmCollection
    {
        protected AutomationJobCollection()
        {
        }

        internal AutomationJobCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// waitUntil and cancellationToken are ignored in this stub, which records the job before
        /// it returns. In the package, the token cancels the HTTP request.
        /// </summary>
        public virtual Task<ArmOperation<AutomationJobResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string jobName, AutomationJobCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(jobName);
            ArgumentNullException.ThrowIfNull(content);

            var store = AutomationStore.For(Client);
            var id = Id.AppendChildResource("jobs", jobName);
            AutomationJobData data;
            lock (store.Sync)
            {
                var runbook = store.FindChild(Id, "runbooks", content.RunbookName);
                if (runbook.PublishedContent is null)
                {
                    throw AutomationStore.BadRequest($"Runbook {content.RunbookName} is not published.");
                }

                if (store.Contains(id))
                {
                    throw AutomationStore.Conflict($"A job with the name {jobName} already exists.");
                }

                var now = AutomationStore.Now;
                data = new AutomationJobData(id)
                {
                    // The job's name is its id, as the program names jobs with a fresh GUID.
                    JobId = Guid.TryParse(jobName, out var jobId) ? jobId : Guid.NewGuid(),
                    RunbookName = runbook.Data.Name,
                    RunOn = content.RunOn,
                    Status = AutomationJobStatus.New,
                    CreatedOn = now,
                    LastModifiedOn = now,
                    LastStatusModifiedOn = now
                };
                foreach (var parameter in content.Parameters)
                {
                    data.ParameterValues[parameter.Key] = parameter.Value;
                }

                store.Put(data);
            }

            return Task.FromResult<ArmOperation<AutomationJobResource>>(
                new StoreOperation<AutomationJobResource>(new AutomationJobResource(Client, ((IStoreData<AutomationJobData>)data).Snapshot())));
        }

        public virtual Task<Response<AutomationJobResource>> GetAsync(string jobName, CancellationToken cancellationToken = default) =>
            Task.FromResult(Get(jobName, cancellationToken));

        public virtual Response<AutomationJobResource> Get(string jobName, CancellationToken cancellationToken = default)
        {
            var data = AutomationStore.For(Client).Get<AutomationJobData>(Id.AppendChildResource("jobs", jobName));
            return StoreResponse.From(new AutomationJobResource(Client, data));
        }
    }

    public class AutomationJobResource : ArmResource
    {
        private readonly AutomationJobData? _data;

        protected AutomationJobResource()
        {
        }

        internal AutomationJobResource(ArmClient client, AutomationJobData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data is not null;

        public virtual AutomationJobData Data =>
            _data ?? throw new InvalidOperationException("The current instance does not have data, you must call Get first.");

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName, string jobName) =>
            AutomationAccountResource.CreateResourceIdentifier(subscriptionId, resourceGroupName, automationAccountName).AppendChildResource("jobs", jobName);

        public virtual Task<Response<AutomationJobResource>> GetAsync(CancellationToken cancellationToken = default)
        {
            var data = AutomationStore.For(Client).Get<AutomationJobData>(Id);
            return Task.FromResult(StoreResponse.From(new AutomationJobResource(Client, data)));
        }

        /// <summary>
        /// This stub changes the status at once under the store lock, through JobStatusMoves. The
        /// package's StopAsync, SuspendAsync and ResumeAsync only send a request, and the job's
        /// status changes when the service acts on it.
        /// </summary>
        public virtual Task<Response> StopAsync(CancellationToken cancellationToken = default) => Move(JobStatusMoves.Stop);

        public virtual Task<Response> SuspendAsync(CancellationToken cancellationToken = default) => Move(JobStatusMoves.Suspend);

        public virtual Task<Response> ResumeAsync(CancellationToken cancellationToken = default) => Move(JobStatusMoves.Resume);

        public virtual Task<Response<AutomationJobStream>> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
        {
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                var stream = store.Find(Id).Streams.FirstOrDefault(s => s.JobStreamId == jobStreamId)
                             ?? throw AutomationStore.NotFound(Id.AppendChildResource("streams", jobStreamId));
                return Task.FromResult(StoreResponse.From(stream));
            }
        }

        /// <summary>The job's streams in the order they were written; a filter is not supported.</summary>
        public virtual AsyncPageable<AutomationJobStream> GetJobStreamsAsync(string? filter = null, CancellationToken cancellationToken = default)
        {
            if (filter is not null)
            {
                throw new NotSupportedException("The automation stand-in does not filter job streams.");
            }

            var store = AutomationStore.For(Client);
            return new StorePageable<AutomationJobStream>(() =>
            {
                lock (store.Sync)
                {
                    return store.Find(Id).Streams.ToList();
                }
            });
        }

        private Task<Response> Move(Func<AutomationJobStatus, AutomationJobStatus> move)
        {
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                var job = (AutomationJobData)store.Find(Id).Data;
                job.Status = move(job.Status ?? AutomationJobStatus.New);
                var now = AutomationStore.Now;
                job.LastStatusModifiedOn = now;
                job.LastModifiedOn = now;
                if (job.Status == AutomationJobStatus.Stopped)
                {
                    job.EndOn = now;
                }
            }

            return Task.FromResult<Response>(StoreResponse.Ok());
        }
    }

    /// <summary>
    /// Writes what the service itself would write: the output streams of recorded jobs and test
    /// jobs, which the stand-in does not execute. Not part of the real package; for tests.
    /// </summary>
    public static class AutomationServiceStore
    {
        public static AutomationJobStream AddJobStream(AutomationJobResource job, AutomationJobStreamType streamType, string streamText, string? summary = null)
        {
            ArgumentNullException.ThrowIfNull(job);
            var store = AutomationStore.For(AutomationStore.ClientOf(job));
            lock (store.Sync)
            {
                var entry = store.Find(job.Id);
                var jobId = ((AutomationJobData)entry.Data).JobId ?? Guid.Empty;
                return Add(entry.Streams, jobId, streamType, streamText, summary);
            }
        }

        public static AutomationJobStream AddTestJobStream(AutomationRunbookResource runbook, AutomationJobStreamType streamType, string streamText, string? summary = null)
        {
            ArgumentNullException.ThrowIfNull(runbook);
            var store = AutomationStore.For(AutomationStore.ClientOf(runbook));
            lock (store.Sync)
            {
                var entry = store.Find(runbook.Id);
                if (entry.TestJob is null)
                {
                    throw AutomationStore.NotFound(runbook.Id.AppendChildResource("draft", "testJob"));
                }

                return Add(entry.TestJobStreams, Guid.Empty, streamType, streamText, summary);
            }
        }

        private static AutomationJobStream Add(List<AutomationJobStream> streams, Guid jobId, AutomationJobStreamType streamType, string streamText, string? summary)
        {
            var stream = new AutomationJobStream
            {
                JobStreamId = $"{jobId:D}:{streams.Count + 1:D20}",
                StreamType = streamType,
                StreamText = streamText,
                Summary = summary ?? streamText,
                Time = AutomationStore.Now
            };
            streams.Add(stream);
            return stream;
        }
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationJobData : ResourceData, IStoreData<AutomationJobData>
    {
        internal AutomationJobData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public Guid? JobId { get; internal set; }

        public string? RunbookName { get; internal set; }

        public string? RunOn { get; internal set; }

        public string? StartedBy { get; internal set; }

        public AutomationJobStatus? Status { get; internal set; }

        public string? StatusDetails { get; internal set; }

        public string? Exception { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? StartOn { get; internal set; }

        public DateTimeOffset? EndOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        public DateTimeOffset? LastStatusModifiedOn { get; internal set; }

        public IReadOnlyDictionary<string, string> Parameters => ParameterValues;

        internal Dictionary<string, string> ParameterValues { get; private set; } = [];

        AutomationJobData IStoreData<AutomationJobData>.Snapshot()
        {
            var copy = (AutomationJobData)MemberwiseClone();
            copy.ParameterValues = new Dictionary<string, string>(ParameterValues);
            return copy;
        }
    }

    public class AutomationJobCreateOrUpdateContent
    {
        public string? RunbookName { get; set; }

        public string? RunOn { get; set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class AutomationJobStream
    {
        internal AutomationJobStream()
        {
        }

        public string? JobStreamId { get; internal init; }

        public AutomationJobStreamType? StreamType { get; internal init; }

        public string? StreamText { get; internal init; }

        public string? Summary { get; internal init; }

        public DateTimeOffset? Time { get; internal init; }
    }
}
