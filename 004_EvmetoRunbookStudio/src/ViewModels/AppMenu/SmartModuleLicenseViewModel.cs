using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

/// <summary>
/// View model that shows the details of a smart module license, including the tenants and
/// subscriptions it covers.
/// </summary>
public class SmartModuleLicenseViewModel : DialogWindowBase
{
    private readonly ITenantService _tenantService;
    private readonly IAzureService _azureService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartModuleLicenseViewModel"/> class.
    /// </summary>
    /// <param name="license">The license.</param>
    /// <param name="azureService">The azureService.</param>
    /// <param name="messageService">The messageService.</param>
    /// <param name="tenantService">The tenantService.</param>
    public SmartModuleLicenseViewModel(
        SmartModuleLicense license,
        IAzureService azureService,
        IMessageService messageService,
        ITenantService tenantService)
        : base(messageService)
    {
        // The license is read only here, so it is checked but not kept in a field.
        EnsureArg.IsNotNull(license, nameof(license));

        _tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));
        _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

        ModuleName = license.ModuleName;
        // A license with no expiry time shows "Unknown" instead of a date; the long date pattern
        // is formatted with the invariant culture.
        ExpiryDate = license.ExpiryTime?.ToStringInvariant(@"D") ?? "Unknown";
        LicenceType = license.LicenseType;
        // The lists are materialised once so the lookups run at construction and not on every
        // bind.
        Tenants = BuildTenantList(license.Tenants).ToList();
        Subscriptions = BuildSubscriptionList(license.Subscriptions).ToList();
    }

    /// <summary>
    /// Gets the expiry date.
    /// </summary>
    /// <value>The expiry date.</value>
    public string ExpiryDate { get; }

    /// <summary>
    /// Gets the type of the licence.
    /// </summary>
    /// <value>The type of the licence.</value>
    public SmartModuleLicenseType LicenceType { get; }

    /// <summary>
    /// Gets the name of the module.
    /// </summary>
    /// <value>The name of the module.</value>
    public string ModuleName { get; }

    /// <summary>
    /// Gets the subscriptions.
    /// </summary>
    /// <value>The subscriptions.</value>
    public IList<string> Subscriptions { get; }

    /// <summary>
    /// Gets the tenants.
    /// </summary>
    /// <value>The tenants.</value>
    public IList<string> Tenants { get; }

    /// <summary>
    /// Builds the subscription list.
    /// </summary>
    /// <param name="subscriptionIds">The subscriptionIds.</param>
    /// <returns></returns>
    private IEnumerable<string> BuildSubscriptionList(IEnumerable<Guid> subscriptionIds)
    {
        var index = 1;
        foreach (Guid id in subscriptionIds)
        {
            // Subscriptions that are not found fall back to showing the bare id, so the list never
            // drops an entry.
            var subscription = _azureService.FindSubscription(id.ToString("D"));

            yield return subscription == null
                ? $"{index}. {id:D}"
                : $"{index}. {subscription.Name} ({subscription.Id:D})";

            index++;
        }
    }

    /// <summary>
    /// Builds the tenant list.
    /// </summary>
    /// <param name="tenantIds">The tenantIds.</param>
    /// <returns></returns>
    private IEnumerable<string> BuildTenantList(IEnumerable<Guid> tenantIds)
    {
        // One directory id can match several registered tenants, and each match gets its own
        // number, so the numbers can run past the count of ids. For example, ids A and B with two
        // tenants on A give lines 1, 2 and 3.
        var index = 1;
        foreach (Guid id in tenantIds)
        {
            var tenants = _tenantService.FindByDirectoryId(id).ToList();
            // An id with no registered tenant still takes a number and shows as the bare id.
            if (tenants.Count != 0)
            {
                foreach (Tenant tenant in tenants)
                {
                    yield return $"{index}. {tenant.Name} ({tenant.TenantId:D})";
                    index++;
                }
            }
            else
            {
                yield return $"{index}. {id:D}";
                index++;
            }
        }
    }
}
