/*
 * Builds model objects and resource ID strings for items under an Automation account by appending
 * a child segment and a name to the account's ResourceId. For example, an account ResourceId
 * ending in "/automationAccounts/a" with the name "Daily" gives
 * ".../automationAccounts/a/runbooks/Daily" from CreateRunbookIdentifier. The factory methods pass
 * the name to the constructor, copy the account and related ids, and compose the same string that
 * the matching Create...Identifier method returns. Job schedules are keyed by a GUID instead of a
 * name. Names are appended verbatim, without validation or escaping.
 */
namespace Evmeto.RunbookStudio.Cloud;

using Evmeto.RunbookStudio.Models.Automation;

public static class AutomationAccountExtensions
{
    /// <summary>
    /// Takes the account id from the runbook and the ID prefix from runbook.Account, so Account
    /// must be non-null; it also sets Uri, which the account-based overload does not.
    /// </summary>
    public static AutomationWebhook NewWebhook(this AutomationRunbook runbook, string name, string uri)
    {
        return new(name)
        {
            AccountId = runbook.AccountId,
            RunbookId = runbook.Id,
            RunbookName = runbook.Name,
            Uri = uri,
            ResourceId = runbook.Account.ResourceId + "/webhooks/" + name
        };
    }

    /// <summary>
    /// The caller supplies the GUID so the ID can match one chosen elsewhere; "D" formats it as 32
    /// hex digits in hyphenated groups of 8-4-4-4-12.
    /// </summary>
    public static AutomationJobSchedule NewJobSchedule(this AutomationRunbook runbook, AutomationSchedule schedule, Guid jobScheduleId)
    {
        return new(schedule.Name)
        {
            AccountId = runbook.AccountId,
            JobScheduleId = jobScheduleId,
            RunbookId = runbook.Id,
            RunbookName = runbook.Name,
            ScheduleId = schedule.Id,
            ScheduleName = schedule.Name,
            ResourceId = $"{runbook.Account.ResourceId}/jobSchedules/{jobScheduleId:D}"
        };
    }

    /// <summary>
    /// This and the following Create...Identifier methods differ only in the segment they append
    /// after the account ResourceId.
    /// </summary>
    public static string CreateCertificateIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/certificates/" + name;
    }

    public static string CreateConnectionIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/connections/" + name;
    }

    public static string CreateConnectionTypeIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/connectionTypes/" + name;
    }

    /// <summary>
    /// Produces the same ResourceId that CreateCredentialIdentifier returns for the same name.
    /// </summary>
    public static AutomationCredential CreateCredential(this AutomationAccount account, string name)
    {
        return new(name)
        {
            AccountId = account.Id,
            ResourceId = account.ResourceId + "/credentials/" + name
        };
    }

    public static string CreateCredentialIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/credentials/" + name;
    }

    public static string CreateJobScheduleIdentifier(this AutomationAccount account, Guid jobScheduleId)
    {
        return $"{account.ResourceId}/jobSchedules/{jobScheduleId:D}";
    }

    public static string CreateRunbookIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/runbooks/" + name;
    }

    /// <summary>
    /// Delegates to CreateScheduleIdentifier, so its result matches NewSchedule, which builds the
    /// same string inline.
    /// </summary>
    public static AutomationSchedule CreateSchedule(this AutomationAccount account, string name)
    {
        return new(name)
        {
            AccountId = account.Id,
            ResourceId = CreateScheduleIdentifier(account, name)
        };
    }

    public static string CreateScheduleIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/schedules/" + name;
    }

    public static AutomationVariable CreateVariable(this AutomationAccount account, string name)
    {
        return new(name)
        {
            AccountId = account.Id,
            ResourceId = account.ResourceId + "/variables/" + name
        };
    }

    public static string CreateVariableIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/variables/" + name;
    }

    public static string CreateWebhookIdentifier(this AutomationAccount account, string name)
    {
        return account.ResourceId + "/webhooks/" + name;
    }

    /// <summary>
    /// The optional callback runs after the ids are set, so it can fill in more fields or overwrite
    /// them.
    /// </summary>
    public static AutomationCertificate NewCertificate(this AutomationAccount account, string name, Action<AutomationCertificate>? builderFunc = null)
    {
        var cert = new AutomationCertificate(name)
        {
            AccountId = account.Id,
            ResourceId = account.ResourceId + "/certificates/" + name
        };

        builderFunc?.Invoke(cert);

        return cert;
    }

    /// <summary>
    /// Copies both the id and the name of the connection type so the connection records which type
    /// it belongs to.
    /// </summary>
    public static AutomationConnection NewConnection(this AutomationAccount account, AutomationConnectionType connectionType, string name)
    {
        return new(name)
        {
            AccountId = account.Id,
            ConnectionTypeId = connectionType.Id,
            ConnectionTypeName = connectionType.Name,
            ResourceId = account.ResourceId + "/connections/" + name
        };
    }

    /// <summary>
    /// Leaves Uri unset; the runbook-based NewWebhook is the overload that sets one.
    /// </summary>
    public static AutomationWebhook NewWebhook(this AutomationAccount account, AutomationRunbook runbook, string webhookName)
    {
        return new(webhookName)
        {
            AccountId = account.Id,
            RunbookId = runbook.Id,
            RunbookName = runbook.Name,
            ResourceId = account.ResourceId + "/webhooks/" + webhookName
        };
    }

    public static AutomationSchedule NewSchedule(this AutomationAccount account, string name)
    {
        return new(name)
        {
            AccountId = account.Id,
            ResourceId = account.ResourceId + "/schedules/" + name
        };
    }

    /// <summary>
    /// Generates a new GUID on each call, so two calls for the same runbook and schedule give
    /// different ResourceIds; it sets only ids, without the runbook and schedule names that the
    /// runbook-based overload fills in.
    /// </summary>
    public static AutomationJobSchedule NewJobSchedule(this AutomationAccount account, AutomationRunbook runbook, AutomationSchedule schedule)
    {
        var jobScheduleId = Guid.NewGuid();

        return new(schedule.Name)
        {
            RunbookId = runbook.Id,
            ScheduleId = schedule.Id,
            JobScheduleId = jobScheduleId,
            AccountId = account.Id,
            ResourceId = CreateJobScheduleIdentifier(account, jobScheduleId)
        };
    }
}
