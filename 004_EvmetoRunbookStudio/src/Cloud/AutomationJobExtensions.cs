/*
 * Converts Azure Automation SDK job objects (test jobs, job data and job streams) and their status
 * and stream-type values into the application's own model types. The object mappers copy fields
 * across and pass each timestamp through TrimMilliseconds. They copy parameter maps into new
 * dictionaries. When a status or stream type is missing or not recognised, they fall back to New
 * or Output. The status and stream-type mappers are the small converters the object mappers call
 * for those two fields.
 */
using System;
using System.Linq;

using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using JobStatus = Evmeto.RunbookStudio.Models.Automation.JobStatus;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Provides extension methods for the job types returned by the SDK for local use.
/// </summary>
internal static class AutomationJobExtensions
{
    /// <summary>
    /// Map a <see cref="RunbookTestJob"/> to a local copy.
    /// </summary>
    /// <param name="source">Original <see cref="RunbookTestJob"/>.</param>
    public static AutomationTestJob MapData(this RunbookTestJob source)
    {
        // Test job status arrives as a string, so Enum.TryParse matches it against the local
        // JobStatus names; "Running" becomes JobStatus.Running, while null, empty or an unknown
        // name gives New. ToDictionary builds a new dictionary, so the local model does not share
        // the SDK's collection.
        return new AutomationTestJob
        {
            CreateTime = source.CreatedOn?.TrimMilliseconds(),
            LastModifiedTime = source.LastModifiedOn?.TrimMilliseconds(),
            LastStatusModifiedTime = source.LastStatusModifiedOn?.TrimMilliseconds(),
            Parameters = source.Parameters.ToDictionary(kv => kv.Key, kv => kv.Value),
            StartTime = source.StartOn?.TrimMilliseconds(),
            Status = Enum.TryParse(source.Status, out JobStatus jobStatus)
                ? jobStatus
                : JobStatus.New,
            StatusDetails = source.StatusDetails,
            Exception = source.Exception
        };
    }

    /// <summary>
    /// Maps an <see cref="AutomationJobStream"/> to a local copy.
    /// </summary>
    public static Models.Automation.AutomationJobStream MapData(this global::Azure.ResourceManager.Automation.Models.AutomationJobStream source)
    {
        // A null source throws ArgumentNullException before any field is read.
        Ensure.Any.IsNotNull(source, nameof(source));

        // A missing stream type becomes Output, and an unrecognised one also ends as Output
        // through the stream-type mapper, so the result always carries a type.
        return new Models.Automation.AutomationJobStream(source.JobStreamId)
        {
            StreamText = source.StreamText,
            StreamType = source.StreamType?.MapData() ?? JobStreamType.Output,
            Summary = source.Summary,
            CreateTime = source.Time
        };
    }

    /// <summary>
    /// Maps an <see cref="AutomationJobData"/> to a local copy.
    /// </summary>
    public static Models.Automation.AutomationRunbookJob MapAutomationJobData(this AutomationJobData source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        var identifier = source.JobId;
        // JobId is the only key for the local job, so mapping stops with AzureIntegrationException
        // when it is absent.
        if (identifier == null)
        {
            throw new AzureIntegrationException("Job ID is undefined");
        }

        // The account name is taken from the parent segment of the job's resource ID. Each Ensure
        // call returns its value or throws when the name or resource group is null or empty, or
        // the subscription is not a GUID. A null Exception becomes an empty string, and a missing
        // or unknown status becomes New.
        return new Models.Automation.AutomationRunbookJob(identifier.Value)
        {
            AutomationAccountName = Ensure.String.IsNotNullOrEmpty(source.Id.Parent?.Name),
            ResourceGroupName = Ensure.String.IsNotNullOrEmpty(source.Id.ResourceGroupName),
            SubscriptionId = Ensure.String.IsGuid(source.Id.SubscriptionId),
            CreationTime = source.CreatedOn?.TrimMilliseconds(),
            LastModifiedTime = source.LastModifiedOn?.TrimMilliseconds(),
            LastStatusModifiedTime = source.LastStatusModifiedOn?.TrimMilliseconds(),
            EndTime = source.EndOn?.TrimMilliseconds(),
            Exception = source.Exception ?? string.Empty,
            RunbookName = source.RunbookName,
            Parameters = source.Parameters.ToDictionary(kv => kv.Key, kv => kv.Value),
            StartTime = source.StartOn?.TrimMilliseconds(),
            StartedBy = source.StartedBy,
            Status = source.Status?.MapData() ?? JobStatus.New,
            StatusDetails = source.StatusDetails,
            RunOn = source.RunOn
        };
    }

    /// <summary>
    /// Map a <see cref="AutomationJobStatus"/> to a local enum.
    /// </summary>
    public static JobStatus? MapData(this AutomationJobStatus source)
    {
        // Each known SDK status is compared with == in turn; thirteen values are mapped one to
        // one.
        if (AutomationJobStatus.Activating == source)
            return JobStatus.Activating;
        if (AutomationJobStatus.Blocked == source)
            return JobStatus.Blocked;
        if (AutomationJobStatus.Completed == source)
            return JobStatus.Completed;
        if (AutomationJobStatus.Disconnected == source)
            return JobStatus.Disconnected;
        if (AutomationJobStatus.Failed == source)
            return JobStatus.Failed;
        if (AutomationJobStatus.New == source)
            return JobStatus.New;
        if (AutomationJobStatus.Removing == source)
            return JobStatus.Removing;
        if (AutomationJobStatus.Resuming == source)
            return JobStatus.Resuming;
        if (AutomationJobStatus.Running == source)
            return JobStatus.Running;
        if (AutomationJobStatus.Stopped == source)
            return JobStatus.Stopped;
        if (AutomationJobStatus.Stopping == source)
            return JobStatus.Stopping;
        if (AutomationJobStatus.Suspended == source)
            return JobStatus.Suspended;
        if (AutomationJobStatus.Suspending == source)
            return JobStatus.Suspending;

        // Returning null rather than a default lets each caller choose its own fallback;
        // MapAutomationJobData uses New.
        return null;
    }

    /// <summary>
    /// Maps a <see cref="AutomationJobStreamType"/> to a <see cref="JobStreamType"/>.
    /// </summary>
    public static JobStreamType MapData(this AutomationJobStreamType jobStreamType)
    {
        // The seven known stream types, including Any, map one to one.
        if (AutomationJobStreamType.Output == jobStreamType)
            return JobStreamType.Output;
        if (AutomationJobStreamType.Debug == jobStreamType)
            return JobStreamType.Debug;
        if (AutomationJobStreamType.Error == jobStreamType)
            return JobStreamType.Error;
        if (AutomationJobStreamType.Warning == jobStreamType)
            return JobStreamType.Warning;
        if (AutomationJobStreamType.Progress == jobStreamType)
            return JobStreamType.Progress;
        if (AutomationJobStreamType.Verbose == jobStreamType)
            return JobStreamType.Verbose;
        if (AutomationJobStreamType.Any == jobStreamType)
            return JobStreamType.Any;

        // Any other value falls back to Output, the same default used when a stream has no type at
        // all.
        return JobStreamType.Output;
    }
}
