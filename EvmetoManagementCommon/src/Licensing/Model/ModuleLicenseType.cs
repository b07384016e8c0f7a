namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The kinds a module licence can be issued as.
    /// </summary>
    public enum ModuleLicenseType
    {
        Evaluation,
        Secure,
        Subscription,
        Tenant
    }
}
