// Stand-in for the credential types of the Azure.ResourceManager.Automation package
// (AutomationCredentialResource, AutomationCredentialCollection, AutomationCredentialData,
// AutomationCredentialCreateOrUpdateContent, AutomationCredentialPatch), kept in the in-process
// AutomationStore. The password is kept but, as by the service, never returned.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationCredentialData : ResourceData, IStoreData<AutomationCredentialData>
    {
        internal AutomationCredentialData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? UserName { get; internal set; }

        public string? Description { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationCredentialData IStoreData<AutomationCredentialData>.Snapshot() => (AutomationCredentialData)MemberwiseClone();
    }

    public class AutomationCredentialCollection : ArmCollection
    {
        protected AutomationCredentialCollection()
        {
        }

        internal AutomationCredentialCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil value and the cancellation token are ignored, as in the other collections
        /// of these stubs.
        /// </summary>
        public virtual Task<ArmOperation<AutomationCredentialResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string credentialName, AutomationCredentialCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(credentialName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("credentials", credentialName);
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                var operation = StoreCalls.Put<AutomationCredentialData, AutomationCredentialResource>(Client, id, existing =>
                {
                    var now = AutomationStore.Now;
                    return new AutomationCredentialData(id)
                    {
                        UserName = content.UserName,
                        Description = content.Description,
                        CreatedOn = existing?.CreatedOn ?? now,
                        LastModifiedOn = now
                    };
                }, d => new AutomationCredentialResource(Client, d));
                store.Find(id).Secret = content.Password;
                return operation;
            }
        }

        public virtual Task<Response<AutomationCredentialResource>> GetAsync(string credentialName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationCredentialData, AutomationCredentialResource>(Client, Id.AppendChildResource("credentials", credentialName), d => new AutomationCredentialResource(Client, d));

        public virtual AsyncPageable<AutomationCredentialResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationCredentialData, AutomationCredentialResource>(Client, Id, "credentials", d => new AutomationCredentialResource(Client, d));
    }

    public class AutomationCredentialResource : ArmResource
    {
        protected AutomationCredentialResource()
        {
        }

        internal AutomationCredentialResource(ArmClient client, AutomationCredentialData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationCredentialData Data { get; } = null!;

        public virtual Task<Response<AutomationCredentialResource>> UpdateAsync(AutomationCredentialPatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            var store = AutomationStore.For(Client);
            lock (store.Sync)
            {
                var response = StoreCalls.Update<AutomationCredentialData, AutomationCredentialResource>(Client, Id, d =>
                {
                    d.UserName = patch.UserName ?? d.UserName;
                    d.Description = patch.Description ?? d.Description;
                    d.LastModifiedOn = AutomationStore.Now;
                }, d => new AutomationCredentialResource(Client, d));
                if (patch.Password is not null)
                {
                    store.Find(Id).Secret = patch.Password;
                }

                return response;
            }
        }

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationCredentialCreateOrUpdateContent
    {
        /// <summary>
        /// None of the arguments is checked for null, unlike the SDK model, which throws
        /// ArgumentNullException; a null password is kept as the stored secret as it is.
        /// </summary>
        public AutomationCredentialCreateOrUpdateContent(string name, string userName, string password)
        {
            Name = name;
            UserName = userName;
            Password = password;
        }

        public string Name { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string? Description { get; set; }
    }

    public class AutomationCredentialPatch
    {
        public string? Name { get; set; }

        public string? UserName { get; set; }

        public string? Password { get; set; }

        public string? Description { get; set; }
    }
}
