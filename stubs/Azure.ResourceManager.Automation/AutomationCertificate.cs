// Stand-in for the certificate types of the Azure.ResourceManager.Automation package
// (AutomationCertificateResource, AutomationCertificateCollection, AutomationCertificateData,
// AutomationCertificateCreateOrUpdateContent, AutomationCertificatePatch), kept in the in-process
// AutomationStore. As the service does, it reads thumbprint and expiry from the uploaded
// certificate and refuses content that is no certificate (400).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    public class AutomationCertificateData : ResourceData, IStoreData<AutomationCertificateData>
    {
        internal AutomationCertificateData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null)
        {
        }

        public string? ThumbprintString { get; internal set; }

        public DateTimeOffset? ExpireOn { get; internal set; }

        public bool? IsExportable { get; internal set; }

        public string? Description { get; internal set; }

        public DateTimeOffset? CreatedOn { get; internal set; }

        public DateTimeOffset? LastModifiedOn { get; internal set; }

        AutomationCertificateData IStoreData<AutomationCertificateData>.Snapshot() => (AutomationCertificateData)MemberwiseClone();
    }

    public class AutomationCertificateCollection : ArmCollection
    {
        protected AutomationCertificateCollection()
        {
        }

        internal AutomationCertificateCollection(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>
        /// As in the other collections here, waitUntil and the cancellation token are ignored, and
        /// the content's ThumbprintString is never read, though the SDK sends it with the request;
        /// the thumbprint comes from the loaded certificate.
        /// </summary>
        public virtual Task<ArmOperation<AutomationCertificateResource>> CreateOrUpdateAsync(WaitUntil waitUntil, string certificateName, AutomationCertificateCreateOrUpdateContent content, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(certificateName);
            ArgumentNullException.ThrowIfNull(content);
            using var certificate = Load(content.Base64Value);
            var id = Id.AppendChildResource("certificates", certificateName);
            return StoreCalls.Put<AutomationCertificateData, AutomationCertificateResource>(Client, id, existing =>
            {
                var now = AutomationStore.Now;
                return new AutomationCertificateData(id)
                {
                    ThumbprintString = certificate.Thumbprint,
                    ExpireOn = new DateTimeOffset(certificate.NotAfter.ToUniversalTime()),
                    IsExportable = content.IsExportable ?? false,
                    Description = content.Description,
                    CreatedOn = existing?.CreatedOn ?? now,
                    LastModifiedOn = now
                };
            }, d => new AutomationCertificateResource(Client, d));
        }

        public virtual Task<Response<AutomationCertificateResource>> GetAsync(string certificateName, CancellationToken cancellationToken = default) =>
            StoreCalls.Get<AutomationCertificateData, AutomationCertificateResource>(Client, Id.AppendChildResource("certificates", certificateName), d => new AutomationCertificateResource(Client, d));

        public virtual AsyncPageable<AutomationCertificateResource> GetAllAsync(CancellationToken cancellationToken = default) =>
            StoreCalls.List<AutomationCertificateData, AutomationCertificateResource>(Client, Id, "certificates", d => new AutomationCertificateResource(Client, d));

        private static X509Certificate2 Load(string? base64Value)
        {
            try
            {
                var bytes = Convert.FromBase64String(base64Value ?? string.Empty);
                try
                {
                    return X509CertificateLoader.LoadPkcs12(bytes, null);
                }
                catch (CryptographicException)
                {
                    return X509CertificateLoader.LoadCertificate(bytes);
                }
            }
            catch (Exception ex) when (ex is FormatException or CryptographicException)
            {
                throw AutomationStore.BadRequest("The certificate content is not a valid certificate. " + ex.Message);
            }
        }
    }

    public class AutomationCertificateResource : ArmResource
    {
        protected AutomationCertificateResource()
        {
        }

        internal AutomationCertificateResource(ArmClient client, AutomationCertificateData data) : base(client, data.Id)
        {
            Data = data;
        }

        public virtual AutomationCertificateData Data { get; } = null!;

        public virtual Task<Response<AutomationCertificateResource>> UpdateAsync(AutomationCertificatePatch patch, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(patch);
            return StoreCalls.Update<AutomationCertificateData, AutomationCertificateResource>(Client, Id, d =>
            {
                d.Description = patch.Description ?? d.Description;
                d.LastModifiedOn = AutomationStore.Now;
            }, d => new AutomationCertificateResource(Client, d));
        }

        public virtual Task<ArmOperation> DeleteAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => StoreCalls.Delete(Client, Id);
    }
}

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationCertificateCreateOrUpdateContent
    {
        /// <summary>
        /// Neither argument is checked for null, unlike the SDK model, which throws
        /// ArgumentNullException; a null base64Value is first met in Load, which reads it as an
        /// empty string.
        /// </summary>
        public AutomationCertificateCreateOrUpdateContent(string name, string base64Value)
        {
            Name = name;
            Base64Value = base64Value;
        }

        public string Name { get; set; }

        public string Base64Value { get; set; }

        public string? Description { get; set; }

        public string? ThumbprintString { get; set; }

        public bool? IsExportable { get; set; }
    }

    public class AutomationCertificatePatch
    {
        public string? Name { get; set; }

        public string? Description { get; set; }
    }
}
