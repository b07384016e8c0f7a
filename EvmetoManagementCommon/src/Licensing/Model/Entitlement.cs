namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A module entitlement granted by a valid module licence; its string form is the licence key.
    /// </summary>
    public sealed class Entitlement
    {
        private readonly string _licenseKey;

        internal Entitlement(string licenseKey)
        {
            _licenseKey = licenseKey;
        }

        public override string ToString() => _licenseKey;
    }
}
