// Stand-in for the extension methods of the Azure.ResourceManager.Automation package
// (AutomationExtensions): automation accounts reached from ArmClient, SubscriptionResource and
// ResourceGroupResource. They read the in-process AutomationStore of the ArmClient, never Azure.
using Azure.Core;
using Azure.ResourceManager.Resources;

namespace Azure.ResourceManager.Automation;

public static class AutomationExtensions
{
    public static AutomationAccountResource GetAutomationAccountResource(this ArmClient client, ResourceIdentifier id)
    {
        ArgumentNullException.ThrowIfNull(client);
        return new AutomationAccountResource(client, id);
    }

    public static AsyncPageable<AutomationAccountResource> GetAutomationAccountsAsync(this SubscriptionResource subscriptionResource, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(subscriptionResource);
        var client = AutomationStore.ClientOf(subscriptionResource);
        var store = AutomationStore.For(client);
        return new StorePageable<AutomationAccountResource>(() => store
            .ListByPrefix<AutomationAccountData>(subscriptionResource.Id.ToString(), AutomationAccountResource.ResourceType)
            .Select(d => new AutomationAccountResource(client, d))
            .ToList());
    }

    /// <summary>The automation accounts of a resource group; creating one here is how an account enters the store.</summary>
    public static AutomationAccountCollection GetAutomationAccounts(this ResourceGroupResource resourceGroupResource)
    {
        ArgumentNullException.ThrowIfNull(resourceGroupResource);
        return new AutomationAccountCollection(AutomationStore.ClientOf(resourceGroupResource), resourceGroupResource.Id);
    }
}
