// Stand-in for the webhook types of the Azure.ResourceManager.Automation package
// (AutomationWebhookResource, AutomationWebhookCollection, AutomationWebhookData,
// AutomationWebhookCreateOrUpdateContent, AutomationWebhookPatch), kept in the in-process
// AutomationStore. A webhook needs its runbook (404 without) and the address made by
// AutomationAccountResource.GenerateUriWebhookAsync (400 without); as by the service, the address
// is not returned afterwards.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationWebhookData : ResourceData, IStoreData<AutomationWebhookData>
    {
        internal AutomationWebhookData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? RunbookName { get; internal set; }

        public string? RunOn { get; internal set; }

        public bool? IsEnabled { get; internal set; }

        public DateTimeOffset? ExpireOn { get; internal set; }

        public string? Description { get; internal set; }

        public IReadOnlyDictionary<string, string> Parameters => ParameterValues;

        internal Dictionary<string, string> ParameterValues { get; set; } = [];

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationWebhookData IStoreData<AutomationWebhookData>.Snapshot()
        {
            var copy = (AutomationWebhookData)MemberwiseClone();
            copy.ParameterValues = new Dictionary<string, string>(ParameterValues);
            return copy;
        }
    }

    public class AutomationWebhookCollection : ArmCollection
    {
        protected AutomationWebhookCollection()
        {
        }

        internal AutomationWebhookCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil and cancellationToken arguments are ignored here. The store is written
        /// before the task returns. In the library, the call sends them with the request, and for
        /// WaitUntil.Started it may return before the service finishes.
        /// </summary>
        public virtual Task<ArmOperation<AutomationWebhookResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string webhookName, AutomationWebhookCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(webhookName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("webhooks", webhookName);
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                if (content.Uri is null)
                {
                    throw AutomationStore.BadRequest("A webhook needs the address made by GenerateUri.");
                }

                var runbook = store.FindChild(Id, "runbooks", content.RunbookName);
                var operation = StoreCalls.Put<AutomationWebhookData, AutomationWebhookResource>(Client, id, existing =>
                {
                    var now = AutomationStore.Now;
                    return new AutomationWebhookData(id)
                    {
                        RunbookName = runbook.Data.Name,
                        RunOn = content.RunOn,
                        IsEnabled = content.IsEnabled ?? false,
                        ExpireOn = content.ExpireOn,
                        ParameterValues = new Dictionary<string, string>(content.Parameters),
                        CreatedOn = existing?.CreatedOn ?? now,
                        LastModifiedOn = now
                    };
                }, d => new AutomationWebhookResource(Client, d));
                store.Find(id).Secret = content.Uri.ToString();
                return operation;
            }
        }

        public virtual Task<Response<AutomationWebhookResource>> GetAsync(string webhookName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationWebhookData, AutomationWebhookResource>(Client, Id.AppendChildResource("webhooks", webhookName), d => new AutomationWebhookResource(Client, d));

        public virtual AsyncPageable<AutomationWebhookResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationWebhookData, AutomationWebhookResource>(Client, Id, "webhooks", d => new AutomationWebhookResource(Client, d));
    }

    public class AutomationWebhookResource : ArmResource
    {
        protected AutomationWebhookResource()
        {
        }

        internal AutomationWebhookResource(ArmClient client, AutomationWebhookData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationWebhookData Data { get; } = null!;

        /// <summary>The patch's parameters replace the stored ones.</summary>
        public virtual Task<Response<AutomationWebhookResource>> UpdateAsync(AutomationWebhookPatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            return StoreCalls.Update<AutomationWebhookData, AutomationWebhookResource>(Client, Id, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.IsEnabled = patch.IsEnabled ?? d.IsEnabled;
                d.RunOn = patch.RunOn;
                d.ParameterValues = new Dictionary<string, string>(patch.Parameters);
                d.LastModifiedOn = AutomationStore.Now;
            }, d => new AutomationWebhookResource(Client, d));
        }

        /// <summary>
        /// Both arguments are ignored here, and the entry is removed before the task returns. The
        /// library honours the token and, for WaitUntil.Started, can return before the deletion
        /// completes.
        /// </summary>
        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationWebhookCreateOrUpdateContent
    {
        public AutomationWebhookCreateOrUpdateContent(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool? IsEnabled { get; set; }

        public Uri? Uri { get; set; }

        public DateTimeOffset? ExpireOn { get; set; }

        public string? RunbookName { get; set; }

        public string? RunOn { get; set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class AutomationWebhookPatch
    {
        public string? Name { get; set; }

        public string? Description { get; set; }

        public bool? IsEnabled { get; set; }

        public string? RunOn { get; set; }

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}
