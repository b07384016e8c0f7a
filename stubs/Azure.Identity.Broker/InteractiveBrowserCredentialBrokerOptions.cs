// Stands in for Azure.Identity.Broker's InteractiveBrowserCredentialBrokerOptions: the interactive
// browser options plus the default-account choice; no broker is used, so the parent window handle
// is not kept.
namespace Azure.Identity.Broker;

public class InteractiveBrowserCredentialBrokerOptions : InteractiveBrowserCredentialOptions
{
    public InteractiveBrowserCredentialBrokerOptions(IntPtr parentWindowHandle)
    {
    }

    public bool UseDefaultBrokerAccount { get; set; }
}
