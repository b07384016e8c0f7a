/*
 * Maps Azure Automation resource data onto the app's local models and decides whether a cloud copy
 * has moved past the stored copy. Most change checks apply TrimMilliseconds to the cloud
 * LastModifiedOn and test whether the stored time is strictly earlier. Under nullable comparison,
 * a missing time on either side gives false, so the item reads as unchanged. The rest parses
 * subscription IDs, reads runbook states, parses integers from BinaryData and unwraps Azure
 * responses.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.Resources.Models;
using FluentResults;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Exceptions;
using System.Text.RegularExpressions;
using SubscriptionState = Evmeto.RunbookStudio.Models.Automation.SubscriptionState;

namespace Evmeto.RunbookStudio.Cloud;

internal static class ResourceDataExtensions
{
    /// <summary>
    /// Returns the whole matched text as the first element and the segment after "/subscriptions/"
    /// as the second. The pattern is anchored at both ends, so that text is the entire input. For
    /// example, "/subscriptions/abc/resourceGroups/rg" gives
    /// ("/subscriptions/abc/resourceGroups/rg", "abc").
    /// </summary>
    public static (string ResourceGroupName, string SubscriptionId) ParseSubscriptionId(this string value)
    {
        var regex = new Regex(@"^/subscriptions/(?<subscriptionId>[^/]+)(/.*)?$");
        var match = regex.Match(value);
        if (!match.Success)
        {
            throw new ArgumentException("Invalid resource ID format.", nameof(value));
        }

        var subscriptionId = match.Groups["subscriptionId"].Value;

        return (match.Value, subscriptionId);
    }

    public static async Task<bool> HasAutomationAccounts(this SubscriptionResource subscriptionResource, CancellationToken cancellationToken = default)
    {
        // Pages through every account into a list before counting, so the cost grows with the
        // number of accounts.
        var automationAccountsResult = await subscriptionResource.GetAutomationAccountsAsync(cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
        return automationAccountsResult.Count > 0;
    }

    public static DateTimeOffset? GetCreatedOn(this ResourceData resourceData)
    {
        // Only these nine Automation data types carry CreatedOn; any other ResourceData, or null,
        // yields null.
        return resourceData switch
        {
            AutomationAccountData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationCertificateData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationConnectionData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationConnectionTypeData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationCredentialData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationRunbookData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationScheduleData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationVariableData d => d.CreatedOn?.TrimMilliseconds(),
            AutomationWebhookData d => d.CreatedOn?.TrimMilliseconds(),
            _ => null
        };
    }

    public static DateTimeOffset? GetLastModifiedOn(this ResourceData resourceData)
    {
        return resourceData switch
        {
            AutomationAccountData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationCertificateData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationConnectionData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationConnectionTypeData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationCredentialData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationRunbookData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationScheduleData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationVariableData d => d.LastModifiedOn?.TrimMilliseconds(),
            AutomationWebhookData d => d.LastModifiedOn?.TrimMilliseconds(),
            _ => null
        };
    }

    /// <summary>
    /// A null timestamp on either side makes the lifted comparison false, so the entity counts as
    /// unchanged.
    /// </summary>
    public static bool IsChanged(this ResourceData resourceData, Models.Automation.AzureEntity entity)
    {
        switch (resourceData)
        {
            case AutomationAccountData automationAccountData when entity is Models.Automation.AutomationAccount automationAccount:
                return automationAccount.CloudLastModifiedTime < automationAccountData.GetLastModifiedOn();

            // This case matches any resourceData, including null, once the entity is an
            // AutomationEntity, and GetLastModifiedOn returns null for types it does not list.
            case var _ when entity is Models.Automation.AutomationEntity automationEntity:
                return automationEntity.CloudLastModifiedOn < resourceData.GetLastModifiedOn();

            default:
                return false;
        }
    }

    /// <summary>
    /// New and Edit runbooks have draft content.
    /// </summary>
    public static bool HasDraftContent(this AutomationRunbookResource resource)
    {
        return resource.Data.State == RunbookState.New || resource.Data.State == RunbookState.Edit;
    }

    /// <summary>
    /// Edit is in both checks, because an edited runbook has a draft as well as published content.
    /// </summary>
    public static bool HasPublishedContext(this AutomationRunbookResource resource)
    {
        return resource.Data.State == RunbookState.Published || resource.Data.State == RunbookState.Edit;
    }

    public static bool IsChanged(this AutomationAccountResource resource, Models.Automation.AutomationAccount automationAccount)
    {
        return automationAccount.CloudLastModifiedTime < resource.Data.LastModifiedOn?.TrimMilliseconds();
    }

    public static bool IsChanged(this AutomationRunbookDraft data, Models.Automation.AutomationRunbookDraft draft)
    {
        return draft.CloudLastModifiedOn < data.LastModifiedOn?.TrimMilliseconds();
    }

    /// <summary>
    /// Both timestamps null counts as not changed, because nullable equality treats two nulls as
    /// equal. So this is not the plain negation of IsChanged.
    /// </summary>
    public static bool IsNotChanged(this AutomationRunbookDraft data, Models.Automation.AutomationRunbookDraft draft)
    {
        return draft.CloudLastModifiedOn == data.LastModifiedOn?.TrimMilliseconds();
    }

    /// <summary>
    /// Both IsChangedFrom overloads run the same test, so the call can read in either direction.
    /// </summary>
    public static bool IsChangedFrom(this Models.Automation.AutomationRunbook runbook, AutomationRunbookResource resource)
    {
        return runbook.CloudLastModifiedOn < resource.Data.LastModifiedOn?.TrimMilliseconds();
    }

    public static bool IsChangedFrom(this AutomationRunbookResource resource, Models.Automation.AutomationRunbook runbook)
    {
        return runbook.CloudLastModifiedOn < resource.Data.LastModifiedOn?.TrimMilliseconds();
    }

    public static bool IsChanged(this Models.Automation.AutomationRunbookDraft entity, AutomationRunbookDraft resourceData)
    {
        return entity.CloudLastModifiedOn < resourceData.LastModifiedOn?.TrimMilliseconds();
    }

    /// <summary>
    /// Reports a change when the display name differs under ordinal, case-sensitive comparison, or
    /// when the state differs. For tenants, it only looks for cloud tenant IDs that are missing
    /// from the local list.
    /// </summary>
    public static bool IsChanged(this SubscriptionData data, Models.Automation.Subscription subscription)
    {
        if (!subscription.Name.Equals(data.DisplayName, StringComparison.Ordinal))
        {
            return true;
        }

        // A state that is null or does not parse becomes the enum's default value before the
        // comparison.
        if ((Enum.TryParse(data.State?.ToString(), out SubscriptionState dataState) ? dataState : default) != subscription.State)
        {
            return true;
        }

        // Skips entries without a TenantId and unwraps the rest to plain Guid values.
        var subscriptionTenantsInData = data.ManagedByTenants.DistinctBy(t => t.TenantId).Where(t => t.TenantId != null).Select(t => t.TenantId!.Value);

        if (subscriptionTenantsInData.Except(subscription.ManagedByTenants).Any())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses the payload's text as an integer. For example, bytes "42" give 42, while quoted text
    /// or non-numeric text gives null.
    /// </summary>
    public static int? ToInt(this BinaryData source)
    {
        if(!int.TryParse(source.ToString(), out var result))
        {
            return null;
        }

        return result;
    }

    /// <summary>
    /// The caller's factory is optional; without it, a RunbookStudioException is thrown.
    /// </summary>
    public static T ValueOrThrow<T>(this global::Azure.Response<T> source, Func<Exception>? factory = null)
    {
        if(!source.HasValue)
        {
            var ex = factory?.Invoke() ?? new RunbookStudioException("Response from Azure did not contain any data");
            throw ex;
        }

        return source.Value;
    }

    /// <summary>
    /// The factory is required in this overload, so there is no default exception.
    /// </summary>
    public static T ValueOrThrow<T>(this global::Azure.ResourceManager.ArmOperation<T> source, Func<Exception> factory)
    {
        if (!source.HasValue)
        {
            throw factory();
        }

        return source.Value;
    }
}
