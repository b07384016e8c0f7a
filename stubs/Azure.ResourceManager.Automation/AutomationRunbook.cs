// Stand-in for the runbook types of the Azure.ResourceManager.Automation package
// (AutomationRunbookResource, AutomationRunbookCollection, AutomationRunbookData and the models for
// creating, patching, drafts and test jobs). Runbooks keep their published text, their draft and
// their test job in the in-process AutomationStore; a test job is recorded, not executed. Runbook
// parameters are not read out of the script text.
using System.Text;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationRunbookData : TrackedResourceData, IStoreData<AutomationRunbookData>
    {
        internal AutomationRunbookData(ResourceIdentifier id, IDictionary<string, string> tags, AzureLocation location)
            : base(id, id.Name, id.ResourceType, null, tags, location)
        {
        }

        public AutomationRunbookType? RunbookType { get; internal set; }

        public RunbookState? State { get; internal set; }

        public string? Description { get; internal set; }

        public string? LastModifiedBy { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        public IList<string> OutputTypes { get; private set; } = new List<string>();

        public IDictionary<string, AutomationRunbookParameterDefinition> Parameters { get; private set; } =
            new Dictionary<string, AutomationRunbookParameterDefinition>();

        internal AutomationRunbookData Copy(IDictionary<string, string> tags, AzureLocation location) =>
            new(Id, tags, location)
            {
                RunbookType = RunbookType,
                State = State,
                Description = Description,
                LastModifiedBy = LastModifiedBy,
                CreatedOn = CreatedOn,
                LastModifiedOn = LastModifiedOn,
                OutputTypes = OutputTypes.ToList(),
                Parameters = AutomationRunbookParameterDefinition.Copy(Parameters)
            };

        internal void TakeFrom(AutomationRunbookDraft draft)
        {
            OutputTypes = draft.OutputTypes.ToList();
            Parameters = AutomationRunbookParameterDefinition.Copy(draft.Parameters);
        }

        AutomationRunbookData IStoreData<AutomationRunbookData>.Snapshot() => Copy(new Dictionary<string, string>(Tags), Location);
    }

    public class AutomationRunbookCollection : ArmCollection
    {
        protected AutomationRunbookCollection()
        {
        }

        internal AutomationRunbookCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>Creates a runbook with an empty draft in state New, or changes an existing runbook's properties.</summary>
        public virtual Task<ArmOperation<AutomationRunbookResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string runbookName, AutomationRunbookCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            // This stub does not keep content.Draft, content.Name or the logging settings
            // (LogActivityTrace, IsLogProgressEnabled, IsLogVerboseEnabled), and
            // AutomationRunbookData has no properties for them. The package sends all of content
            // in the request body.
            ArgumentException.ThrowIfNullOrEmpty(runbookName);
            ArgumentNullException.ThrowIfNull(content);

            var store = AutomationStore.For(Client);
            var id = Id.AppendChildResource("runbooks", runbookName);
            AutomationRunbookData data;
            lock (store.Sync)
            {
                var now = AutomationStore.Now;
                var existing = store.Contains(id) ? (AutomationRunbookData)store.Find(id).Data : null;
                data = existing?.Copy(new Dictionary<string, string>(content.Tags), content.Location)
                       ?? new AutomationRunbookData(id, new Dictionary<string, string>(content.Tags), content.Location)
                       {
                           State = RunbookState.New,
                           CreatedOn = now
                       };
                data.RunbookType = content.RunbookType;
                data.Description = content.Description;
                data.LastModifiedOn = now;

                var entry = store.Put(data);
                if (existing is null)
                {
                    entry.Draft = new AutomationRunbookDraft { CreatedOn = now, LastModifiedOn = now, IsInEditMode = false };
                    entry.DraftContent = string.Empty;
                }
            }

            return Task.FromResult<ArmOperation<AutomationRunbookResource>>(
                new StoreOperation<AutomationRunbookResource>(new AutomationRunbookResource(Client, ((IStoreData<AutomationRunbookData>)data).Snapshot())));
        }

        public virtual Task<Response<AutomationRunbookResource>> GetAsync(string runbookName, CancellationToken cancellationToken = default) =>
            Task.FromResult(Get(runbookName, cancellationToken));

        public virtual Response<AutomationRunbookResource> Get(string runbookName, CancellationToken cancellationToken = default)
        {
            var data = AutomationStore.For(Client).Get<AutomationRunbookData>(Id.AppendChildResource("runbooks", runbookName));
            return StoreResponse.From(new AutomationRunbookResource(Client, data));
        }

        public virtual AsyncPageable<AutomationRunbookResource> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var store = AutomationStore.For(Client);
            return new StorePageable<AutomationRunbookResource>(() =>
                store.List<AutomationRunbookData>(Id, "runbooks").Select(d => new AutomationRunbookResource(Client, d)).ToList());
        }
    }

    public class AutomationRunbookResource : ArmResource
    {
        private readonly AutomationRunbookData? _data;

        protected AutomationRunbookResource()
        {
        }

        internal AutomationRunbookResource(ArmClient client, AutomationRunbookData data) : base(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data is not null;

        public virtual AutomationRunbookData Data =>
            _data ?? throw new InvalidOperationException("The current instance does not have data, you must call Get first.");

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName, string runbookName) =>
            AutomationAccountResource.CreateResourceIdentifier(subscriptionId, resourceGroupName, automationAccountName).AppendChildResource("runbooks", runbookName);

        private AutomationStore Store => AutomationStore.For(Client);

        public virtual Task<Response<AutomationRunbookResource>> GetAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(StoreResponse.From(new AutomationRunbookResource(Client, Store.Get<AutomationRunbookData>(Id))));

        public virtual Task<Response<AutomationRunbookResource>> UpdateAsync(AutomationRunbookPatch patch, CancellationToken cancellationToken = default)
        {
            // This stub ignores patch.Name and the logging settings. The package sends them in the
            // PATCH body.
            ArgumentNullException.ThrowIfNull(patch);
            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                var current = (AutomationRunbookData)entry.Data;
                var data = current.Copy(new Dictionary<string, string>(patch.Tags), patch.Location ?? current.Location);
                data.Description = patch.Description ?? current.Description;
                data.LastModifiedOn = AutomationStore.Now;
                entry.Data = data;
            }

            return GetAsync(cancellationToken);
        }

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            Store.Remove(Id);
            return Task.FromResult<ArmOperation>(new StoreOperation());
        }

        /// <summary>The published text; a runbook never published has none (404).</summary>
        public virtual Task<Response<string>> GetContentAsync(CancellationToken cancellationToken = default)
        {
            lock (Store.Sync)
            {
                var content = Store.Find(Id).PublishedContent ?? throw AutomationStore.NotFound(Id.AppendChildResource("content", "published"));
                return Task.FromResult(StoreResponse.From(content));
            }
        }

        public virtual Task<Response<AutomationRunbookDraft>> GetRunbookDraftAsync(CancellationToken cancellationToken = default)
        {
            lock (Store.Sync)
            {
                var draft = Store.Find(Id).Draft ?? throw AutomationStore.NotFound(Id.AppendChildResource("draft", "content"));
                return Task.FromResult(StoreResponse.From(draft.Copy()));
            }
        }

        public virtual Task<Response<string>> GetContentRunbookDraftAsync(CancellationToken cancellationToken = default)
        {
            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                if (entry.Draft is null)
                {
                    throw AutomationStore.NotFound(Id.AppendChildResource("draft", "content"));
                }

                return Task.FromResult(StoreResponse.From(entry.DraftContent ?? string.Empty));
            }
        }

        /// <summary>Replaces the draft text; a published runbook goes into Edit.</summary>
        public virtual async Task<ArmOperation> ReplaceContentRunbookDraftAsync(WaitUntil waitUntil, Stream runbookContent, CancellationToken cancellationToken = default)
        {
            // waitUntil is ignored, and the draft text is stored before this method returns. In
            // the package, replacing draft content is a long-running operation, and with
            // WaitUntil.Started it can return before the service has finished.
            ArgumentNullException.ThrowIfNull(runbookContent);
            using var reader = new StreamReader(runbookContent, Encoding.UTF8, leaveOpen: true);
            var text = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);

            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                var data = (AutomationRunbookData)entry.Data;
                var now = AutomationStore.Now;
                if (data.State == RunbookState.Published)
                {
                    data.State = RunbookState.Edit;
                }

                entry.Draft ??= new AutomationRunbookDraft { CreatedOn = now, OutputTypes = data.OutputTypes.ToList(), Parameters = AutomationRunbookParameterDefinition.Copy(data.Parameters) };
                entry.Draft.LastModifiedOn = now;
                entry.Draft.IsInEditMode = data.State == RunbookState.Edit;
                entry.DraftContent = text;
                data.LastModifiedOn = now;
            }

            return new StoreOperation();
        }

        /// <summary>Makes the draft the published runbook; without a draft there is nothing to publish (400).</summary>
        public virtual Task<ArmOperation> PublishAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default)
        {
            // waitUntil is ignored, and publishing is complete under the lock before return. In
            // the package, publishing is a long-running operation that WaitUntil.Started can leave
            // unfinished on return.
            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                var draft = entry.Draft ?? throw AutomationStore.BadRequest($"Runbook {Id.Name} has no draft to publish.");
                var data = (AutomationRunbookData)entry.Data;
                entry.PublishedContent = entry.DraftContent ?? string.Empty;
                data.TakeFrom(draft);
                data.State = RunbookState.Published;
                data.LastModifiedOn = AutomationStore.Now;
                entry.Draft = null;
                entry.DraftContent = null;
            }

            return Task.FromResult<ArmOperation>(new StoreOperation());
        }

        /// <summary>Records a test job of the draft; a test job still going answers 409.</summary>
        public virtual Task<Response<RunbookTestJob>> CreateTestJobAsync(RunbookTestJobCreateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(content);
            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                if (entry.Draft is null)
                {
                    throw AutomationStore.BadRequest($"Runbook {Id.Name} has no draft to test.");
                }

                if (entry.TestJob is { } running && !JobStatusMoves.HasEnded(new AutomationJobStatus(running.Status!)))
                {
                    throw AutomationStore.Conflict($"A test job of runbook {Id.Name} is already {running.Status}.");
                }

                var now = AutomationStore.Now;
                entry.TestJob = new RunbookTestJob
                {
                    Status = AutomationJobStatus.New.ToString(),
                    RunOn = content.RunOn,
                    CreatedOn = now,
                    LastModifiedOn = now,
                    LastStatusModifiedOn = now,
                    ParameterValues = new Dictionary<string, string>(content.Parameters)
                };
                entry.TestJobStreams.Clear();
                return Task.FromResult(StoreResponse.From(entry.TestJob.Copy()));
            }
        }

        public virtual Task<Response<RunbookTestJob>> GetTestJobAsync(CancellationToken cancellationToken = default)
        {
            lock (Store.Sync)
            {
                return Task.FromResult(StoreResponse.From(FindTestJob(Store.Find(Id)).Copy()));
            }
        }

        /// <summary>
        /// As with jobs, this stub changes the test job's status at once. The package only sends
        /// the stop, suspend or resume request, and the service changes the status later.
        /// </summary>
        public virtual Task<Response> StopTestJobAsync(CancellationToken cancellationToken = default) => MoveTestJob(JobStatusMoves.Stop);

        public virtual Task<Response> SuspendTestJobAsync(CancellationToken cancellationToken = default) => MoveTestJob(JobStatusMoves.Suspend);

        public virtual Task<Response> ResumeTestJobAsync(CancellationToken cancellationToken = default) => MoveTestJob(JobStatusMoves.Resume);

        public virtual Task<Response<AutomationJobStream>> GetTestJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
        {
            lock (Store.Sync)
            {
                var entry = Store.Find(Id);
                FindTestJob(entry);
                var stream = entry.TestJobStreams.FirstOrDefault(s => s.JobStreamId == jobStreamId)
                             ?? throw AutomationStore.NotFound(Id.AppendChildResource("draft", "testJob").AppendChildResource("streams", jobStreamId));
                return Task.FromResult(StoreResponse.From(stream));
            }
        }

        /// <summary>The test job's streams in the order they were written; a filter is not supported.</summary>
        public virtual AsyncPageable<AutomationJobStream> GetTestJobStreamsAsync(string? filter = null, CancellationToken cancellationToken = default)
        {
            if (filter is not null)
            {
                throw new NotSupportedException("The automation stand-in does not filter job streams.");
            }

            var store = Store;
            return new StorePageable<AutomationJobStream>(() =>
            {
                lock (store.Sync)
                {
                    var entry = store.Find(Id);
                    FindTestJob(entry);
                    return entry.TestJobStreams.ToList();
                }
            });
        }

        private RunbookTestJob FindTestJob(StoreEntry entry) =>
            entry.TestJob ?? throw AutomationStore.NotFound(Id.AppendChildResource("draft", "testJob"));

        private Task<Response> MoveTestJob(Func<AutomationJobStatus, AutomationJobStatus> move)
        {
            lock (Store.Sync)
            {
                var job = FindTestJob(Store.Find(Id));
                job.Status = move(new AutomationJobStatus(job.Status ?? AutomationJobStatus.New.ToString())).ToString();
                var now = AutomationStore.Now;
                job.LastStatusModifiedOn = now;
                job.LastModifiedOn = now;
                if (job.Status == AutomationJobStatus.Stopped.ToString())
                {
                    job.EndOn = now;
                }
            }

            return Task.FromResult<Response>(StoreResponse.Ok());
        }
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationRunbookParameterDefinition
    {
        public string? RunbookParameterType { get; set; }

        public bool? IsMandatory { get; set; }

        public string? DefaultValue { get; set; }

        internal static Dictionary<string, AutomationRunbookParameterDefinition> Copy(IDictionary<string, AutomationRunbookParameterDefinition> source) =>
            source.ToDictionary(
                kv => kv.Key,
                kv => new AutomationRunbookParameterDefinition
                {
                    RunbookParameterType = kv.Value.RunbookParameterType,
                    IsMandatory = kv.Value.IsMandatory,
                    DefaultValue = kv.Value.DefaultValue
                });
    }

    public class AutomationRunbookDraft
    {
        public bool? IsInEditMode { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }

        public DateTimeOffset? LastModifiedOn { get; set; }

        public IList<string> OutputTypes { get; internal set; } = new List<string>();

        public IDictionary<string, AutomationRunbookParameterDefinition> Parameters { get; internal set; } =
            new Dictionary<string, AutomationRunbookParameterDefinition>();

        internal AutomationRunbookDraft Copy() =>
            new()
            {
                IsInEditMode = IsInEditMode,
                CreatedOn = CreatedOn,
                LastModifiedOn = LastModifiedOn,
                OutputTypes = OutputTypes.ToList(),
                Parameters = AutomationRunbookParameterDefinition.Copy(Parameters)
            };
    }

    public class AutomationRunbookCreateOrUpdateContent
    {
        public AutomationRunbookCreateOrUpdateContent(AutomationRunbookType runbookType)
        {
            RunbookType = runbookType;
        }

        public AutomationRunbookType RunbookType { get; set; }

        public string? Name { get; set; }

        public string? Description { get; set; }

        public AzureLocation Location { get; set; }

        public int? LogActivityTrace { get; set; }

        public bool? IsLogProgressEnabled { get; set; }

        public bool? IsLogVerboseEnabled { get; set; }

        public AutomationRunbookDraft? Draft { get; set; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }

    public class AutomationRunbookPatch
    {
        public string? Name { get; set; }

        public string? Description { get; set; }

        public AzureLocation? Location { get; set; }

        public int? LogActivityTrace { get; set; }

        public bool? IsLogProgressEnabled { get; set; }

        public bool? IsLogVerboseEnabled { get; set; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }

    public class RunbookTestJobCreateContent
    {
        public string? RunOn { get; set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class RunbookTestJob
    {
        internal RunbookTestJob()
        {
        }

        public string? Status { get; internal set; }

        public string? StatusDetails { get; internal set; }

        public string? RunOn { get; internal set; }

        public string? Exception { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? StartOn { get; internal set; }

        public DateTimeOffset? EndOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        public DateTimeOffset? LastStatusModifiedOn { get; internal set; }

        public IReadOnlyDictionary<string, string> Parameters => ParameterValues;

        internal Dictionary<string, string> ParameterValues { get; set; } = [];

        internal RunbookTestJob Copy()
        {
            var copy = (RunbookTestJob)MemberwiseClone();
            copy.ParameterValues = new Dictionary<string, string>(ParameterValues);
            return copy;
        }
    }
}
