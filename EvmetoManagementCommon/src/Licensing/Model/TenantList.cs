using System.Collections.Generic;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The tenants a module licence covers.
    /// </summary>
    public class TenantList
    {
        public List<LicensedTenant> Tenants { get; set; } = new List<LicensedTenant>();
    }
}
