/*
 * Kinds of license a smart module can have, with Evaluation as the zero default.
 */
namespace Evmeto.RunbookStudio.Models.Licensing
{
    public enum SmartModuleLicenseType
    {
        Evaluation,
        Secure,
        Subscription,
        Tenant,
    }
}
