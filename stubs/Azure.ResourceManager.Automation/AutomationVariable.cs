// Stand-in for the variable types of the Azure.ResourceManager.Automation package
// (AutomationVariableResource, AutomationVariableCollection, AutomationVariableData,
// AutomationVariableCreateOrUpdateContent, AutomationVariablePatch), kept in the in-process
// AutomationStore. An encrypted variable's value is kept but, as by the service, not returned.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationVariableData : ResourceData, IStoreData<AutomationVariableData>
    {
        private string? _value;

        internal AutomationVariableData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? Value
        {
            get => IsEncrypted == true ? null : _value;
            internal set => _value = value;
        }

        public bool? IsEncrypted { get; internal set; }

        public string? Description { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationVariableData IStoreData<AutomationVariableData>.Snapshot() => (AutomationVariableData)MemberwiseClone();
    }

    public class AutomationVariableCollection : ArmCollection
    {
        protected AutomationVariableCollection()
        {
        }

        internal AutomationVariableCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil and cancellationToken arguments are ignored. The variable is written to
        /// the store at once, and the operation is already completed, whereas the real package
        /// honours both.
        /// </summary>
        public virtual Task<ArmOperation<AutomationVariableResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string variableName, AutomationVariableCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(variableName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("variables", variableName);
            return StoreCalls.Put<AutomationVariableData, AutomationVariableResource>(Client, id, existing =>
            {
                var now = AutomationStore.Now;
                return new AutomationVariableData(id)
                {
                    Value = content.Value,
                    IsEncrypted = content.IsEncrypted ?? false,
                    Description = content.Description,
                    CreatedOn = existing?.CreatedOn ?? now,
                    LastModifiedOn = now
                };
            }, d => new AutomationVariableResource(Client, d));
        }

        public virtual Task<Response<AutomationVariableResource>> GetAsync(string variableName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationVariableData, AutomationVariableResource>(Client, Id.AppendChildResource("variables", variableName), d => new AutomationVariableResource(Client, d));

        public virtual AsyncPageable<AutomationVariableResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationVariableData, AutomationVariableResource>(Client, Id, "variables", d => new AutomationVariableResource(Client, d));
    }

    public class AutomationVariableResource : ArmResource
    {
        protected AutomationVariableResource()
        {
        }

        internal AutomationVariableResource(ArmClient client, AutomationVariableData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationVariableData Data { get; } = null!;

        public virtual Task<Response<AutomationVariableResource>> UpdateAsync(AutomationVariablePatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            return StoreCalls.Update<AutomationVariableData, AutomationVariableResource>(Client, Id, d =>
            {
                if (patch.Value is not null)
                {
                    d.Value = patch.Value;
                }

                d.Description = patch.Description ?? d.Description;
                d.LastModifiedOn = AutomationStore.Now;
            }, d => new AutomationVariableResource(Client, d));
        }

        /// <summary>
        /// The variable is removed before returning, and waitUntil and cancellationToken are not
        /// read, unlike the real package.
        /// </summary>
        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationVariableCreateOrUpdateContent
    {
        public AutomationVariableCreateOrUpdateContent(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string? Value { get; set; }

        public bool? IsEncrypted { get; set; }

        public string? Description { get; set; }
    }

    public class AutomationVariablePatch
    {
        public string? Name { get; set; }

        public string? Value { get; set; }

        public string? Description { get; set; }
    }
}
