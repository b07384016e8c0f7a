// Stand-in for the automation account types of the Azure.ResourceManager.Automation package
// (AutomationAccountResource, AutomationAccountCollection, AutomationAccountData and
// AutomationAccountCreateOrUpdateContent), reading and writing the in-process AutomationStore.
using System.Security.Cryptography;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationAccountData : TrackedResourceData, IStoreData<AutomationAccountData>
    {
        /// <summary>
        /// Internal here and given the whole resource id and tags, unlike the SDK's
        /// AutomationAccountData, whose public constructor takes only a location.
        /// </summary>
        internal AutomationAccountData(ResourceIdentifier id, IDictionary<string, string> tags, AzureLocation location)
            : base(id, id.Name, id.ResourceType, null, tags, location)
        {
        }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationAccountData IStoreData<AutomationAccountData>.Snapshot() =>
            new(Id, new Dictionary<string, string>(Tags), Location) { CreatedOn = CreatedOn, LastModifiedOn = LastModifiedOn };
    }

    public class AutomationAccountResource : ArmResource
    {
        public static readonly ResourceType ResourceType = "Microsoft.Automation/automationAccounts";

        private readonly AutomationAccountData? _data;

        protected AutomationAccountResource()
        {
        }

        internal AutomationAccountResource(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
            if (id.ResourceType != ResourceType)
            {
                throw new ArgumentException($"Invalid resource type {id.ResourceType} expected {ResourceType}", nameof(id));
            }
        }

        internal AutomationAccountResource(ArmClient client, AutomationAccountData data) : this(client, data.Id)
        {
            _data = data;
        }

        public virtual bool HasData => _data is not null;

        public virtual AutomationAccountData Data =>
            _data ?? throw new InvalidOperationException("The current instance does not have data, you must call Get first.");

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string automationAccountName) =>
            new($"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Automation/automationAccounts/{automationAccountName}");

        public virtual AutomationCertificateCollection GetAutomationCertificates() => new(Client, Id);

        public virtual AutomationConnectionCollection GetAutomationConnections() => new(Client, Id);

        public virtual AutomationConnectionTypeCollection GetAutomationConnectionTypes() => new(Client, Id);

        public virtual AutomationCredentialCollection GetAutomationCredentials() => new(Client, Id);

        public virtual AutomationJobCollection GetAutomationJobs() => new(Client, Id);

        public virtual AutomationJobScheduleCollection GetAutomationJobSchedules() => new(Client, Id);

        public virtual AutomationRunbookCollection GetAutomationRunbooks() => new(Client, Id);

        public virtual AutomationScheduleCollection GetAutomationSchedules() => new(Client, Id);

        public virtual AutomationVariableCollection GetAutomationVariables() => new(Client, Id);

        public virtual AutomationWebhookCollection GetAutomationWebhooks() => new(Client, Id);

        public virtual HybridRunbookWorkerGroupCollection GetHybridRunbookWorkerGroups() => new(Client, Id);

        public virtual Task<Response<AutomationJobResource>> GetAutomationJobAsync(string jobName, CancellationToken cancellationToken = default) =>
            GetAutomationJobs().GetAsync(jobName, cancellationToken);

        public virtual Response<AutomationJobResource> GetAutomationJob(string jobName, CancellationToken cancellationToken = default) =>
            GetAutomationJobs().Get(jobName, cancellationToken);

        public virtual Response<AutomationRunbookResource> GetAutomationRunbook(string runbookName, CancellationToken cancellationToken = default) =>
            GetAutomationRunbooks().Get(runbookName, cancellationToken);

        /// <summary>
        /// Makes a new webhook address for this account. Like the service, the store does not keep it:
        /// the caller hands it back when creating the webhook.
        /// </summary>
        public virtual Task<Response<string>> GenerateUriWebhookAsync(CancellationToken cancellationToken = default)
        {
            var store = AutomationStore.For(Client);
            AutomationAccountData account;
            lock (store.Sync)
            {
                account = (AutomationAccountData)store.Find(Id).Data;
            }

            // No request is sent, unlike the SDK, which asks the service for the address; here the
            // host gets a fresh GUID and the token is 32 random bytes in Base64, escaped for the
            // query string.
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            var uri = $"https://{Guid.NewGuid():D}.webhook.{account.Location.Name}.azure-automation.net/webhooks?token={Uri.EscapeDataString(token)}";
            return Task.FromResult(StoreResponse.From(uri));
        }
    }

    /// <summary>The automation accounts of one resource group.</summary>
    public class AutomationAccountCollection : ArmCollection
    {
        protected AutomationAccountCollection()
        {
        }

        internal AutomationAccountCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil value and the cancellation token are ignored: the account is written
        /// before the method returns, so the operation is already complete even for
        /// WaitUntil.Started, where the SDK may hand back an operation that is still running.
        /// </summary>
        public virtual Task<ArmOperation<AutomationAccountResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string automationAccountName, AutomationAccountCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(automationAccountName);
            ArgumentNullException.ThrowIfNull(content);

            var store = AutomationStore.For(Client);
            var id = AutomationAccountResource.CreateResourceIdentifier(Id.SubscriptionId!, Id.ResourceGroupName!, automationAccountName);
            AutomationAccountData data;
            lock (store.Sync)
            {
                var now = AutomationStore.Now;
                var createdOn = store.Contains(id) ? ((AutomationAccountData)store.Find(id).Data).CreatedOn : now;
                data = new AutomationAccountData(id, new Dictionary<string, string>(content.Tags), content.Location)
                {
                    CreatedOn = createdOn,
                    LastModifiedOn = now
                };
                store.Put(data);
            }

            return Task.FromResult<ArmOperation<AutomationAccountResource>>(
                new StoreOperation<AutomationAccountResource>(new AutomationAccountResource(Client, ((IStoreData<AutomationAccountData>)data).Snapshot())));
        }

        public virtual Task<Response<AutomationAccountResource>> GetAsync(string automationAccountName, CancellationToken cancellationToken = default)
        {
            var id = AutomationAccountResource.CreateResourceIdentifier(Id.SubscriptionId!, Id.ResourceGroupName!, automationAccountName);
            var data = AutomationStore.For(Client).Get<AutomationAccountData>(id);
            return Task.FromResult(StoreResponse.From(new AutomationAccountResource(Client, data)));
        }
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationAccountCreateOrUpdateContent
    {
        public AzureLocation Location { get; set; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }
}
