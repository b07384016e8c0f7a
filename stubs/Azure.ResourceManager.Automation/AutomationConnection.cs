// Stand-in for the connection and connection type types of the Azure.ResourceManager.Automation
// package (AutomationConnectionResource/Collection/Data, AutomationConnectionTypeResource/
// Collection/Data and their create and patch models), kept in the in-process AutomationStore.
// Connection types enter the store through AutomationConnectionTypeCollection.CreateOrUpdateAsync.
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationConnectionData : ResourceData, IStoreData<AutomationConnectionData>
    {
        internal AutomationConnectionData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? ConnectionTypeName { get; internal set; }

        public string? Description { get; internal set; }

        public IReadOnlyDictionary<string, string> FieldDefinitionValues => Values;

        internal Dictionary<string, string> Values { get; set; } = [];

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationConnectionData IStoreData<AutomationConnectionData>.Snapshot()
        {
            var copy = (AutomationConnectionData)MemberwiseClone();
            copy.Values = new Dictionary<string, string>(Values);
            return copy;
        }
    }

    public class AutomationConnectionCollection : ArmCollection
    {
        protected AutomationConnectionCollection()
        {
        }

        internal AutomationConnectionCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// The waitUntil value and the cancellation token are ignored; the connection is written
        /// before the method returns, so the operation is complete whichever value is passed.
        /// </summary>
        public virtual Task<ArmOperation<AutomationConnectionResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string connectionName, AutomationConnectionCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("connections", connectionName);
            return StoreCalls.Put<AutomationConnectionData, AutomationConnectionResource>(Client, id, existing =>
            {
                var now = AutomationStore.Now;
                return new AutomationConnectionData(id)
                {
                    ConnectionTypeName = content.ConnectionType.Name,
                    Description = content.Description,
                    Values = new Dictionary<string, string>(content.FieldDefinitionValues),
                    CreatedOn = existing?.CreatedOn ?? now,
                    LastModifiedOn = now
                };
            }, d => new AutomationConnectionResource(Client, d));
        }

        public virtual Task<Response<AutomationConnectionResource>> GetAsync(string connectionName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationConnectionData, AutomationConnectionResource>(Client, Id.AppendChildResource("connections", connectionName), d => new AutomationConnectionResource(Client, d));

        public virtual AsyncPageable<AutomationConnectionResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationConnectionData, AutomationConnectionResource>(Client, Id, "connections", d => new AutomationConnectionResource(Client, d));
    }

    public class AutomationConnectionResource : ArmResource
    {
        protected AutomationConnectionResource()
        {
        }

        internal AutomationConnectionResource(ArmClient client, AutomationConnectionData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationConnectionData Data { get; } = null!;

        /// <summary>The patch's field values replace the stored ones.</summary>
        public virtual Task<Response<AutomationConnectionResource>> UpdateAsync(AutomationConnectionPatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            return StoreCalls.Update<AutomationConnectionData, AutomationConnectionResource>(Client, Id, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.Values = new Dictionary<string, string>(patch.FieldDefinitionValues);
                d.LastModifiedOn = AutomationStore.Now;
            }, d => new AutomationConnectionResource(Client, d));
        }

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }

    public class AutomationConnectionTypeData : ResourceData, IStoreData<AutomationConnectionTypeData>
    {
        internal AutomationConnectionTypeData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public bool? IsGlobal { get; internal set; }

        public string? Description { get; internal set; }

        public IReadOnlyDictionary<string, AutomationConnectionFieldDefinition> FieldDefinitions => Definitions;

        internal Dictionary<string, AutomationConnectionFieldDefinition> Definitions { get; set; } = [];

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationConnectionTypeData IStoreData<AutomationConnectionTypeData>.Snapshot()
        {
            var copy = (AutomationConnectionTypeData)MemberwiseClone();
            copy.Definitions = Definitions.ToDictionary(kv => kv.Key, kv => kv.Value.Copy());
            return copy;
        }
    }

    public class AutomationConnectionTypeCollection : ArmCollection
    {
        protected AutomationConnectionTypeCollection()
        {
        }

        internal AutomationConnectionTypeCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        public virtual Task<ArmOperation<AutomationConnectionTypeResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string connectionTypeName, AutomationConnectionTypeCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionTypeName);
            ArgumentNullException.ThrowIfNull(content);
            var id = Id.AppendChildResource("connectionTypes", connectionTypeName);
            return StoreCalls.Put<AutomationConnectionTypeData, AutomationConnectionTypeResource>(Client, id, existing =>
            {
                var now = AutomationStore.Now;
                return new AutomationConnectionTypeData(id)
                {
                    IsGlobal = content.IsGlobal ?? false,
                    Definitions = content.FieldDefinitions.ToDictionary(kv => kv.Key, kv => kv.Value.Copy()),
                    CreatedOn = existing?.CreatedOn ?? now,
                    LastModifiedOn = now
                };
            }, d => new AutomationConnectionTypeResource(Client, d));
        }

        public virtual Task<Response<AutomationConnectionTypeResource>> GetAsync(string connectionTypeName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationConnectionTypeData, AutomationConnectionTypeResource>(Client, Id.AppendChildResource("connectionTypes", connectionTypeName), d => new AutomationConnectionTypeResource(Client, d));

        public virtual AsyncPageable<AutomationConnectionTypeResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationConnectionTypeData, AutomationConnectionTypeResource>(Client, Id, "connectionTypes", d => new AutomationConnectionTypeResource(Client, d));
    }

    public class AutomationConnectionTypeResource : ArmResource
    {
        protected AutomationConnectionTypeResource()
        {
        }

        internal AutomationConnectionTypeResource(ArmClient client, AutomationConnectionTypeData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationConnectionTypeData Data { get; } = null!;
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class ConnectionTypeAssociationProperty
    {
        public string? Name { get; set; }
    }

    public class AutomationConnectionCreateOrUpdateContent
    {
        /// <summary>
        /// Neither argument is checked for null, unlike the SDK model, which throws
        /// ArgumentNullException; a null connectionType is only noticed when CreateOrUpdateAsync
        /// builds the stored data and reads its Name, as a NullReferenceException.
        /// </summary>
        public AutomationConnectionCreateOrUpdateContent(string name, ConnectionTypeAssociationProperty connectionType)
        {
            Name = name;
            ConnectionType = connectionType;
        }

        public string Name { get; set; }

        public ConnectionTypeAssociationProperty ConnectionType { get; set; }

        public string? Description { get; set; }

        public IDictionary<string, string> FieldDefinitionValues { get; } = new Dictionary<string, string>();
    }

    public class AutomationConnectionPatch
    {
        public string? Name { get; set; }

        public string? Description { get; set; }

        public IDictionary<string, string> FieldDefinitionValues { get; } = new Dictionary<string, string>();
    }

    public class AutomationConnectionFieldDefinition
    {
        /// <summary>
        /// The field type is not checked for null, unlike the SDK model, which throws
        /// ArgumentNullException at construction.
        /// </summary>
        public AutomationConnectionFieldDefinition(string fieldDefinitionType)
        {
            FieldDefinitionType = fieldDefinitionType;
        }

        public string FieldDefinitionType { get; set; }

        public bool? IsEncrypted { get; set; }

        public bool? IsOptional { get; set; }

        internal AutomationConnectionFieldDefinition Copy() =>
            new(FieldDefinitionType) { IsEncrypted = IsEncrypted, IsOptional = IsOptional };
    }

    public class AutomationConnectionTypeCreateOrUpdateContent
    {
        /// <summary>
        /// The arguments are not checked for null, unlike the SDK model, which throws
        /// ArgumentNullException; a null fieldDefinitions is only noticed when
        /// AutomationConnectionTypeCollection.CreateOrUpdateAsync copies it with ToDictionary,
        /// which then throws.
        /// </summary>
        public AutomationConnectionTypeCreateOrUpdateContent(string name, IDictionary<string, AutomationConnectionFieldDefinition> fieldDefinitions)
        {
            Name = name;
            FieldDefinitions = fieldDefinitions;
        }

        public string Name { get; set; }

        public bool? IsGlobal { get; set; }

        public IDictionary<string, AutomationConnectionFieldDefinition> FieldDefinitions { get; }
    }
}
