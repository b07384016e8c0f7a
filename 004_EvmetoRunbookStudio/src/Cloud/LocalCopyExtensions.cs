/*
 * Converts the studio's local Automation models into Azure Resource Manager request bodies, and
 * reads cloud runbook data back into local enums. Create contents carry the full set of fields,
 * while patches carry a smaller subset, mostly names, descriptions and a few flags. The schedule
 * create path builds its content from the frequency, advanced-schedule and interval helpers, and
 * it moves start and expiry times forward in place on the caller's object. The runbook create path
 * goes through the local-to-cloud runbook type map, which throws for types the cloud cannot
 * create. The resource identifier helpers only format ARM ids from stored names and ids.
 */
namespace Evmeto.RunbookStudio.Cloud;

using System.Globalization;
using global::Azure.ResourceManager.Automation;
using global::Azure.ResourceManager.Automation.Models;
using global::Azure.ResourceManager.Resources;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;

internal static class LocalCopyExtensions
{
    /// <summary>
    /// Builds the advanced recurrence for a schedule by copying only the list that matches
    /// ScheduleType. Any other type returns an empty AdvancedSchedule, so the recurrence relies on
    /// frequency and interval alone.
    /// </summary>
    public static AutomationAdvancedSchedule GetAutomationAdvancedSchedule(this AutomationSchedule source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        AutomationAdvancedSchedule advancedSchedule = new();

        switch (source.ScheduleType)
        {
            case ScheduleType.WeekDays:
                advancedSchedule.WeekDays.AddRange(source.WeekDays);
                break;
            case ScheduleType.MonthDays:
                advancedSchedule.MonthDays.AddRange(source.MonthDays);
                break;
            case ScheduleType.MonthlyOccurrences:
                // Each monthly occurrence is rebuilt as an SDK object, pairing its occurrence
                // number with an AutomationDayOfWeek constructed from the local Day value.
                advancedSchedule.MonthlyOccurrences.AddRange(source.MonthlyOccurrences.Select(x =>
                    new AutomationAdvancedScheduleMonthlyOccurrence()
                    {
                        Occurrence = x.Occurrence,
                        Day = new AutomationDayOfWeek(x.Day),
                    }));
                break;
        }

        return advancedSchedule;
    }

    /// <summary>
    /// Maps the local frequency one-to-one onto the SDK's frequency values.
    /// GetCreateOrUpdateContent calls this first, so its null check is also the null check for the
    /// schedule create path.
    /// </summary>
    public static AutomationScheduleFrequency GetAutomationScheduleFrequency(this AutomationSchedule source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return source.Frequency switch
        {
            ScheduleFrequency.Day => AutomationScheduleFrequency.Day,
            ScheduleFrequency.Hour => AutomationScheduleFrequency.Hour,
            ScheduleFrequency.Minute => AutomationScheduleFrequency.Minute,
            ScheduleFrequency.Month => AutomationScheduleFrequency.Month,
            ScheduleFrequency.OneTime => AutomationScheduleFrequency.OneTime,
            ScheduleFrequency.Week => AutomationScheduleFrequency.Week,
            _ => (AutomationScheduleFrequency)(string)null,
        };
    }

    /// <summary>
    /// Sends the interval as the text of its ToString form wrapped in BinaryData, so an interval of
    /// 2 becomes the string "2". It is only called when Interval is set, because the second Ensure
    /// throws on a null interval.
    /// </summary>
    public static BinaryData GetAutomationScheduleInterval(this AutomationSchedule source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        Ensure.Any.IsNotNull(source.Interval);

        return BinaryData.FromString(source.Interval?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Produces a create body whose start is at least ten minutes after the rounded current UTC
    /// time. The expiry is never earlier than the start and becomes MaxValue when absent.
    /// </summary>
    public static AutomationScheduleCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationSchedule source)
    {
        AutomationScheduleFrequency frequency = GetAutomationScheduleFrequency(source);
        AutomationAdvancedSchedule advancedSchedule = GetAutomationAdvancedSchedule(source);

        // Worked example: if the rounded time is 12:04, the earliest start is 12:14. A StartOn of
        // 12:10 is moved to 12:14, and an ExpireOn of 12:12 is then raised to 12:14.
        DateTimeOffset nearestMinuteNow = DateTimeOffset.UtcNow.ToNearestMinute();
        DateTimeOffset tenMinutesFromNow = nearestMinuteNow.AddMinutes(10);

        if (source.StartOn < tenMinutesFromNow)
        {
            // This writes back to the caller's schedule, so the adjusted StartOn, and ExpireOn
            // below, remain on the source object after the call.
            source.StartOn = tenMinutesFromNow;
        }

        // A null ExpireOn or StartOn makes this lifted comparison false, so a missing expiry is
        // left as null here and handled when the content is built.
        if (source.ExpireOn < source.StartOn)
        {
            source.ExpireOn = source.StartOn;
        }

        // A null StartOn is not changed by the clamp above, because the comparison there is false,
        // so this fallback computes the same ten-minute-ahead start again.
        DateTimeOffset startOn = source.StartOn ?? DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);

        // The time zone is fixed to UTC, and the expiry is converted to universal time before it
        // is sent.
        AutomationScheduleCreateOrUpdateContent createContent = new(source.Name, startOn, frequency)
        {
            Description = source.Description,
            ExpireOn = source.ExpireOn?.ToUniversalTime() ?? DateTimeOffset.MaxValue,
            TimeZone = "UTC",
            AdvancedSchedule = advancedSchedule,
        };

        // Interval is only assigned when present, which keeps GetAutomationScheduleInterval from
        // throwing on a null interval.
        if (source.Interval is not null)
        {
            createContent.Interval = GetAutomationScheduleInterval(source);
        }

        return createContent;
    }

    /// <summary>
    /// Reads the lifecycle state of a runbook returned by the cloud into the studio's own enum.
    /// </summary>
    public static AutomationRunbookState GetRunbookState(this AutomationRunbookData runbook)
    {
        // Matches on the state's string form, so any state other than these three maps to Unknown
        // rather than failing.
        return runbook.State.ToString() switch
        {
            "New" => AutomationRunbookState.New,
            "Edit" => AutomationRunbookState.Edit,
            "Published" => AutomationRunbookState.Published,
            _ => AutomationRunbookState.Unknown,
        };
    }

    /// <summary>
    /// Turns the cloud runbook kind into the local enum by string comparison, so the match depends
    /// on the exact casing the SDK's ToString produces.
    /// </summary>
    public static Shared.Models.AutomationRunbookType GetRunbookType(this AutomationRunbookData runbook)
    {
        // Unrecognised cloud runbook kinds map to Unknown instead of throwing.
        return runbook.RunbookType.ToString() switch
        {
            "Script" => Shared.Models.AutomationRunbookType.Script,
            "Graph" => Shared.Models.AutomationRunbookType.Graph,
            "PowerShellWorkflow" => Shared.Models.AutomationRunbookType.PowerShellWorkflow,
            "PowerShell" => Shared.Models.AutomationRunbookType.PowerShell,
            "PowerShell7" => Shared.Models.AutomationRunbookType.PowerShell7,
            "PowerShell72" => Shared.Models.AutomationRunbookType.PowerShell72,
            "GraphPowerShellWorkflow" => Shared.Models.AutomationRunbookType.GraphPowerShellWorkflow,
            "GraphPowerShell" => Shared.Models.AutomationRunbookType.GraphPowerShell,
            "Python2" => Shared.Models.AutomationRunbookType.Python2,
            "Python3" => Shared.Models.AutomationRunbookType.Python3,
            _ => Shared.Models.AutomationRunbookType.Unknown,
        };
    }

    /// <summary>
    /// Copies the name, user name and password into the credential create body, with the
    /// description as an optional extra.
    /// </summary>
    public static AutomationCredentialCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationCredential source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new(source.Name, source.UserName, source.Password)
        {
            Description = source.Description,
        };
    }

    public static AutomationCertificateCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationCertificate source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // The surrounding quotes are missing from the output. Add them in manually.
        string thumbprintString = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", source.Thumbprint);

        // For a thumbprint ABC, ThumbprintString is sent as "ABC" with the quote characters
        // included. The certificate data is passed to the constructor alongside the name.
        return new(source.Name, source.Data)
        {
            Description = source.Description,
            IsExportable = source.IsExportable,
            ThumbprintString = thumbprintString,
        };
    }

    public static AutomationVariableCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationVariable source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Only the name goes to the constructor; description, encryption flag and value are
        // optional properties.
        return new(source.Name)
        {
            Description = source.Description,
            IsEncrypted = source.IsEncrypted,

            // Pass null when variable is empty.
            Value = string.IsNullOrEmpty(source.Value) ? null : source.Value,
        };
    }

    public static AutomationConnectionCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationConnection source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // The connection type is referenced by name only, so it must already exist in the account
        // under ConnectionTypeName.
        ConnectionTypeAssociationProperty connectionType = new()
        {
            Name = source.ConnectionTypeName,
        };

        AutomationConnectionCreateOrUpdateContent result = new(source.Name, connectionType)
        {
            Description = source.Description,
        };

        // Field values are copied with the indexer, so a key already present in
        // FieldDefinitionValues is overwritten rather than raising a duplicate-key error.
        foreach (KeyValuePair<string, string> fieldPair in source.FieldValues)
        {
            result.FieldDefinitionValues[fieldPair.Key] = fieldPair.Value;
        }

        return result;
    }

    /// <summary>
    /// Links a schedule and a runbook by name, and carries over the run target and the runbook
    /// parameters. Unlike most methods here it has no null guard, so a null job schedule fails on
    /// first access.
    /// </summary>
    public static AutomationJobScheduleCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationJobSchedule jobSchedule)
    {
        ScheduleAssociationProperty schedule = new()
        {
            Name = jobSchedule.ScheduleName,
        };

        RunbookAssociationProperty runbook = new()
        {
            Name = jobSchedule.RunbookName,
        };

        // A RunOn of "Azure", in any letter case, is sent as null. Every other value is passed
        // through unchanged as the RunOn target.
        var result = new AutomationJobScheduleCreateOrUpdateContent(schedule, runbook)
        {
            RunOn = jobSchedule.RunOn.EqualsIgnoreCase("Azure") ? null : jobSchedule.RunOn,
        };

        foreach (KeyValuePair<string, string> parameter in jobSchedule.Parameters)
        {
            result.Parameters[parameter.Key] = parameter.Value;
        }

        return result;
    }

    /// <summary>
    /// Builds the runbook create body. GetRunbookType throws AzureIntegrationException for
    /// unsupported local types before any other property is set.
    /// </summary>
    public static AutomationRunbookCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationRunbook runbook)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        // LogActivityTrace is sent as the integer value of the local enum, and Draft starts as an
        // empty draft object.
        var result = new AutomationRunbookCreateOrUpdateContent(runbook.GetRunbookType())
        {
            Name = runbook.Name,
            Description = runbook.Description,
            Location = runbook.Location,
            LogActivityTrace = (int)runbook.LogActivityTrace,
            IsLogProgressEnabled = runbook.LogProgress,
            IsLogVerboseEnabled = runbook.LogVerbose,
            Draft = new(),
        };

        // Tags are appended to the SDK's tag collection rather than replacing it.
        result.Tags.AddRange(runbook.Tags);

        return result;
    }

    /// <summary>
    /// Clamps the webhook expiry into the window between ten minutes and ten years less a day from
    /// the rounded current time. It also rejects a webhook that has no URI.
    /// </summary>
    public static AutomationWebhookCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationWebhook webhook)
    {
        // The webhook must stay valid for at least 10 minutes.
        DateTimeOffset validFrom = DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);

        // Max is 10 years.
        DateTimeOffset validUntil = DateTimeOffset.UtcNow.ToNearestMinute().AddYears(10).AddDays(-1);

        // This check runs before the Uri is built, so an empty URI raises RunbookStudioException.
        // A malformed non-empty string still fails in the Uri constructor.
        if (string.IsNullOrEmpty(webhook.Uri))
        {
            throw new RunbookStudioException("Webhook URI cannot be null or empty.");
        }

        DateTimeOffset? expires = webhook.ExpiresOn;
        // Example: an expiry three minutes from now is raised to validFrom, and one twenty years
        // out is lowered to validUntil. A null expiry fails both comparisons and stays null.
        if (expires < validFrom)
        {
            expires = validFrom;
        }

        if (validUntil < expires)
        {
            expires = validUntil;
        }

        var result = new AutomationWebhookCreateOrUpdateContent(webhook.Name)
        {
            // Sometimes new webhooks aren't automatically enabled. Override this for the caller.
            IsEnabled = webhook.IsEnabled,

            ExpireOn = expires ?? DateTimeOffset.MaxValue,
            RunbookName = webhook.RunbookName,
            RunOn = webhook.RunOn.EqualsIgnoreCase("Azure") ? null : webhook.RunOn,
            Uri = new(webhook.Uri),
        };

        foreach (KeyValuePair<string, string> parameter in webhook.Parameters)
        {
            result.Parameters[parameter.Key] = parameter.Value;
        }

        return result;
    }

    /// <summary>
    /// The certificate patch only updates the name and description; the data, thumbprint and
    /// exportable flag are not part of it.
    /// </summary>
    public static AutomationCertificatePatch GetPatch(this AutomationCertificate source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new()
        {
            Name = source.Name,
            Description = source.Description,
        };
    }

    public static AutomationConnectionPatch GetPatch(this AutomationConnection source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Unlike the create path, null field values are sent as empty strings here, so every key
        // in FieldValues appears in the patch with a non-null value.
        var result = new AutomationConnectionPatch()
        {
            Description = source.Description,
            Name = source.Name,
        };

        foreach (KeyValuePair<string, string> pair in source.FieldValues)
        {
            result.FieldDefinitionValues[pair.Key] = pair.Value ?? string.Empty;
        }

        return result;
    }

    /// <summary>
    /// The patch carries the user name and password as well, so both are resent on every credential
    /// update.
    /// </summary>
    public static AutomationCredentialPatch GetPatch(this AutomationCredential source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new()
        {
            Description = source.Description,
            Name = source.Name,
            Password = source.Password,
            UserName = source.UserName,
        };
    }

    /// <summary>
    /// Builds the webhook patch with the same Azure-to-null RunOn rule as the create body. Expiry
    /// and URI are not included, because they are not set on the patch.
    /// </summary>
    public static AutomationWebhookPatch GetPatch(this AutomationWebhook webhook)
    {
        AutomationWebhookPatch result = new()
        {
            Name = webhook.Name,
            Description = webhook.Description,

            IsEnabled = webhook.IsEnabled,
            RunOn = webhook.RunOn.EqualsIgnoreCase("Azure") ? null : webhook.RunOn,
        };

        foreach (KeyValuePair<string, string> parameter in webhook.Parameters)
        {
            result.Parameters[parameter.Key] = parameter.Value;
        }

        return result;
    }

    /// <summary>
    /// Builds the schedule patch from the name, description and enabled flag only. Timing and
    /// recurrence changes are not carried by it.
    /// </summary>
    public static AutomationSchedulePatch GetPatch(this AutomationSchedule source)
    {
        return new AutomationSchedulePatch()
        {
            Name = source.Name,

            // At the point of patching, this is the only parameter that matters.
            IsEnabled = source.IsEnabled,

            Description = source.Description,
        };
    }

    /// <summary>
    /// The value is passed as it is, so an empty string is sent as empty rather than converted to
    /// null as in the create body.
    /// </summary>
    public static AutomationVariablePatch GetPatchData(this AutomationVariable source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new AutomationVariablePatch()
        {
            Description = source.Description,
            Name = source.Name,
            Value = source.Value,
        };
    }

    /// <summary>
    /// Builds a runbook patch that mirrors the create body's metadata. There is no runbook type or
    /// draft, so a patch cannot change the runbook kind.
    /// </summary>
    public static AutomationRunbookPatch GetPatchData(this AutomationRunbook runbook)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        var result = new AutomationRunbookPatch()
        {
            Name = runbook.Name,
            Description = runbook.Description,
            Location = runbook.Location,
            LogActivityTrace = (int)runbook.LogActivityTrace,
            IsLogProgressEnabled = runbook.LogProgress,
            IsLogVerboseEnabled = runbook.LogVerbose,
        };

        result.Tags.AddRange(runbook.Tags);

        return result;
    }

    /// <summary>
    /// Throws through Ensure when the account or its Subscription is null, then builds the id from
    /// the subscription's id, the resource group and the account name.
    /// </summary>
    public static global::Azure.Core.ResourceIdentifier GetResourceIdentifier(this AutomationAccount automationAccount)
    {
        Ensure.Any.IsNotNull(automationAccount);

        return AutomationAccountResource.CreateResourceIdentifier(
            Ensure.Any.IsNotNull(automationAccount.Subscription).SubscriptionId,
            automationAccount.ResourceGroupName,
            automationAccount.Name);
    }

    // Note that this creates an identifier without checking that the object actually exists.
    public static global::Azure.Core.ResourceIdentifier GetResourceIdentifier(this Subscription source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        return SubscriptionResource.CreateResourceIdentifier(source.ResourceId);
    }

    // Note that this creates an identifier without checking that the object actually exists.
    public static global::Azure.Core.ResourceIdentifier GetResourceIdentifier(this AutomationRunbookJob source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        // The subscription id is formatted with the "D" specifier before it is combined with the
        // resource group, account and job names.
        return AutomationJobResource.CreateResourceIdentifier(
            source.SubscriptionId.ToString("D"),
            source.ResourceGroupName,
            source.AutomationAccountName,
            source.JobName);
    }

    /// <summary>
    /// Builds the runbook id from the account's subscription, resource group and name, plus the
    /// runbook's name. Both arguments are checked for null first.
    /// </summary>
    public static global::Azure.Core.ResourceIdentifier GetResourceIdentifier(this AutomationAccount automationAccount, AutomationRunbook runbook)
    {
        Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        return AutomationRunbookResource.CreateResourceIdentifier(
            automationAccount.SubscriptionId.ToString("D"),
            automationAccount.ResourceGroupName,
            automationAccount.Name,
            runbook.Name);
    }

    /// <summary>
    /// Translates the local runbook type into the SDK type used by the runbook create body.
    /// </summary>
    public static AutomationRunbookType GetRunbookType(this AutomationRunbook source)
    {
        // Only these local types can be created in the cloud. Script, PowerShell7,
        // PowerShell72 and Unknown throw, although GetRunbookType on AutomationRunbookData can
        // produce them.
        return source.RunbookType switch
        {
            Shared.Models.AutomationRunbookType.Graph => AutomationRunbookType.Graph,
            Shared.Models.AutomationRunbookType.GraphPowerShell => AutomationRunbookType.GraphPowerShell,
            Shared.Models.AutomationRunbookType.GraphPowerShellWorkflow => AutomationRunbookType.GraphPowerShellWorkflow,
            Shared.Models.AutomationRunbookType.PowerShell => AutomationRunbookType.PowerShell,
            Shared.Models.AutomationRunbookType.PowerShellWorkflow => AutomationRunbookType.PowerShellWorkflow,
            Shared.Models.AutomationRunbookType.Python2 => AutomationRunbookType.Python2,
            Shared.Models.AutomationRunbookType.Python3 => AutomationRunbookType.Python3,
            _ => throw new AzureIntegrationException($"Cannot create runbook of type {source.RunbookType}."),
        };
    }
}
