namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A tenant named in a module licence, by its directory id.
    /// </summary>
    public class LicensedTenant
    {
        public string Id { get; set; }
    }
}
