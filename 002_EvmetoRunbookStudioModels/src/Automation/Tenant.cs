/*
 * Tenant settings record holding name, tenant id, optional application id and redirect URI, with a
 * copy constructor.
 */
using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Automation
{

    public class Tenant
    {
        public string RedirectUri { get; set; } = string.Empty;

        public Guid TenantId { get; set; } = Guid.Empty;

        public Tenant(string name)
        {
            // A null or empty name throws here, but later assignments to the Name setter are not
            // checked.
            Ensure.String.IsNotNullOrEmpty(name);
            Name = name;
        }

        /// <summary>
        /// Copies the name, both ids and the redirect URI, but leaves the integer Id at zero.
        /// </summary>
        public Tenant(Tenant other)
        {
            Ensure.Any.IsNotNull(other);

            Name = other.Name;
            TenantId = other.TenantId;
            ApplicationId = other.ApplicationId;
            RedirectUri = other.RedirectUri;
        }

        public Guid? ApplicationId { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public override string ToString() => $"{Name} ({TenantId})";
    }
}
