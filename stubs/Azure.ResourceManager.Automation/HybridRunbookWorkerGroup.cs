// Stand-in for the hybrid worker group types of the Azure.ResourceManager.Automation package
// (HybridRunbookWorkerGroupResource, HybridRunbookWorkerGroupCollection,
// HybridRunbookWorkerGroupData, HybridRunbookWorkerGroupCreateOrUpdateContent), kept in the
// in-process AutomationStore. No worker runs anything.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class HybridRunbookWorkerGroupData : ResourceData, IStoreData<HybridRunbookWorkerGroupData>
    {
        internal HybridRunbookWorkerGroupData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? CredentialName { get; internal set; }

        HybridRunbookWorkerGroupData IStoreData<HybridRunbookWorkerGroupData>.Snapshot() => (HybridRunbookWorkerGroupData)MemberwiseClone();
    }

    /// <summary>
    /// This collection only creates and lists. The library's collection also has get and exists
    /// calls, which this one lacks.
    /// </summary>
    public class HybridRunbookWorkerGroupCollection : ArmCollection
    {
        protected HybridRunbookWorkerGroupCollection()
        {
        }

        internal HybridRunbookWorkerGroupCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil and cancellationToken arguments are ignored, and the store is written
        /// before the task returns. The library's call honours both.
        /// </summary>
        public virtual Task<ArmOperation<HybridRunbookWorkerGroupResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string hybridRunbookWorkerGroupName, HybridRunbookWorkerGroupCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(hybridRunbookWorkerGroupName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("hybridRunbookWorkerGroups", hybridRunbookWorkerGroupName);
            return StoreCalls.Put<HybridRunbookWorkerGroupData, HybridRunbookWorkerGroupResource>(Client, id,
                _ => new HybridRunbookWorkerGroupData(id) { CredentialName = content.CredentialName },
                d => new HybridRunbookWorkerGroupResource(Client, d));
        }

        public virtual AsyncPageable<HybridRunbookWorkerGroupResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<HybridRunbookWorkerGroupData, HybridRunbookWorkerGroupResource>(Client, Id, "hybridRunbookWorkerGroups", d => new HybridRunbookWorkerGroupResource(Client, d));
    }

    public class HybridRunbookWorkerGroupResource : ArmResource
    {
        protected HybridRunbookWorkerGroupResource()
        {
        }

        internal HybridRunbookWorkerGroupResource(ArmClient client, HybridRunbookWorkerGroupData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual HybridRunbookWorkerGroupData Data { get; } = null!;
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class HybridRunbookWorkerGroupCreateOrUpdateContent
    {
        public string? CredentialName { get; set; }
    }
}
