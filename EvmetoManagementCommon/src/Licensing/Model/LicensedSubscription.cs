namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A subscription named in a module licence, by its subscription id.
    /// </summary>
    public class LicensedSubscription
    {
        public string Id { get; set; }
    }
}
