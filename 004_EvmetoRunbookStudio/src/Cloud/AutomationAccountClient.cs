/*
 * Wraps one Automation account resource to start, resume, stop and suspend runbook jobs and to
 * request a webhook URI. The job methods catch any exception and return a failed FluentResults
 * result carrying its message, while webhook URI generation rethrows it wrapped in
 * AzureIntegrationException. Starting a job builds the request through GetCreateOrUpdateContent
 * and maps the returned job data with MapAutomationJobData. Resume, stop and suspend each first
 * look the job up by name, so each makes two service calls.
 */
namespace Evmeto.RunbookStudio.Cloud;

using global::Azure.ResourceManager.Automation;
using global::Azure.ResourceManager.Automation.Models;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

public sealed class AutomationAccountClient(AutomationAccountResource automationResource) : IAutomationAccountClient
{
    /// <summary>
    /// Every operation goes through this resource.
    /// </summary>
    private readonly AutomationAccountResource _automationResource = automationResource;

    public async Task<Result<AutomationRunbookJob>> StartRunbookJobAsync(AutomationRunbook runbook, string hostName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // A new hyphenated GUID names the job, so each call creates a new job rather than
            // updating an existing one.
            var jobId = Guid.NewGuid().ToString("D");
            var createParams = GetCreateOrUpdateContent(runbook.Name, hostName, parameters);
            // WaitUntil.Started returns once the service accepts the create, not when the job
            // finishes, so the returned data reflects only its initial state.
            var response = await _automationResource
                .GetAutomationJobs()
                .CreateOrUpdateAsync(global::Azure.WaitUntil.Started, jobId, createParams, cancellationToken: cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
            var jobData = response.Value.Data;
            // A response without a JobId is turned into a failure instead of being mapped.
            return jobData.JobId is not null
                ? jobData.MapAutomationJobData()
                : Result.Fail("Job does not contain a valid JobId.");
        }
        catch (Exception ex)
        {
            // The runbook object is interpolated, so the message shows whatever its ToString
            // produces.
            return Result.Fail($"Failed to start job for runbook {runbook}. {ex.Message}");
        }
    }

    public async Task<Result> ResumeRunbookJobAsync(string jobName, CancellationToken cancellationToken = default)
    {
        try
        {
            // If the lookup throws, for example because no job has this name, the catch below
            // turns it into a failed result.
            var job = await _automationResource.GetAutomationJobAsync(jobName, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            await job.Value.ResumeAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to resume automation job. {ex.Message}");
        }
    }

    public async Task<Result> StopRunbookJobAsync(string jobName, CancellationToken cancellationToken = default)
    {
        try
        {
            var job = await _automationResource.GetAutomationJobAsync(jobName, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            await job.Value.StopAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to stop automation job. {ex.Message}");
        }
    }

    public async Task<Result> SuspendRunbookJobAsync(string jobName, CancellationToken cancellationToken = default)
    {
        try
        {
            var job = await _automationResource.GetAutomationJobAsync(jobName, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            await job.Value.SuspendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail($"Failed to suspend automation job. {ex.Message}");
        }
    }

    public async Task<Uri> GenerateUriWebhookAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _automationResource.GenerateUriWebhookAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // A returned string that is not an absolute URI makes the Uri constructor throw, and
            // that error is wrapped below as well.
            return new Uri(response.Value);
        }
        catch (Exception ex)
        {
            // Unlike the job methods, this one reports failure by throwing.
            throw new AzureIntegrationException(ex.Message, ex);
        }
    }

    private static AutomationJobCreateOrUpdateContent GetCreateOrUpdateContent(string runbookName, string runOn, IDictionary<string, string> parameters)
    {
        var content = new AutomationJobCreateOrUpdateContent
        {
            RunbookName = runbookName,
            RunOn = runOn
        };

        // Copies each caller parameter pair into the request; the host name travels as RunOn and
        // is passed through unchanged.
        content.Parameters.AddRange(parameters);
        return content;
    }
}
