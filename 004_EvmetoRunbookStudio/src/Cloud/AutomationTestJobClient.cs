/*
 * Wraps the test-job operations of one Azure Automation runbook resource: starting a test run,
 * reading its status and output streams, and resuming, stopping or suspending it. SDK results are
 * converted to the app's own models through MapData. Exceptions from the Azure calls are rethrown
 * as AzureIntegrationException with the original as the inner exception. TestTestJobAsync is the
 * one exception: it turns a 404 into null, so callers can tell that no test job exists.
 */
using Azure;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using System.Collections.Generic;
using System.Net;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using AutomationJobStream = Evmeto.RunbookStudio.Models.Automation.AutomationJobStream;

namespace Evmeto.RunbookStudio.Cloud;

/// <inheritdoc cref="IAutomationTestJobClient"/>
public sealed class AutomationTestJobClient : IAutomationTestJobClient
{
    /// <summary>
    /// This is the only state the client holds, and each operation targets the single test job of
    /// this runbook.
    /// </summary>
    private readonly AutomationRunbookResource _resource;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationTestJobClient"/> class.
    /// </summary>
    /// <param name="resource">The automation runbook resource.</param>
    public AutomationTestJobClient(AutomationRunbookResource resource)
    {
        _resource = resource;
    }

    /// <inheritdoc />
    public async Task<AutomationJobStream> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
    {
        // This guard runs outside the try block, so a null or empty id fails with the guard's own
        // exception rather than AzureIntegrationException.
        Ensure.String.IsNotNullOrEmpty(jobStreamId);

        try
        {
            var jobStreamResponse = await _resource.GetTestJobStreamAsync(jobStreamId, cancellationToken).ConfigureAwait(false);
            return jobStreamResponse.Value.MapData();
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task<IList<AutomationJobStream>> GetJobStreamsAsync()
    {
        var result = new List<AutomationJobStream>();

        // Creating the pageable sends no request. Pages are fetched while the loop below
        // enumerates, which is why failures surface inside the try block.
        AsyncPageable<global::Azure.ResourceManager.Automation.Models.AutomationJobStream> jobStreamsResponse = _resource.GetTestJobStreamsAsync();

        try
        {
            // Pages are collected into one list. If any page fails, the streams read so far are
            // discarded and only the wrapped exception reaches the caller.
            await foreach (var jobStream in jobStreamsResponse.ConfigureAwait(false))
            {
                result.Add(jobStream.MapData());
            }

            return result;
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task<AutomationTestJob?> StartJobAsync(IDictionary<string, string> parameters, string runOn, CancellationToken cancellationToken = default)
    {
        try
        {
            // A runOn of "Azure" in any letter case is sent as an empty string, so the request
            // names no worker group. Any other value is passed through unchanged. A null runOn
            // throws here and is wrapped like a service error.
            if (runOn.Equals("Azure", StringComparison.OrdinalIgnoreCase))
            {
                runOn = string.Empty;
            }

            var createContent = new RunbookTestJobCreateContent
            {
                RunOn = runOn,
            };

            // The caller's parameters are copied into the collection the create content already
            // exposes.
            createContent.Parameters.AddRange(parameters);

            var testJobResponse = await _resource.CreateTestJobAsync(createContent, cancellationToken).ConfigureAwait(false);
            return testJobResponse.Value.MapData();
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task<AutomationTestJob?> TestTestJobAsync()
    {
        try
        {
            var testJobResponse = await _resource.GetTestJobAsync().ConfigureAwait(false);
            return testJobResponse.Value.MapData();
        }
        catch (RequestFailedException requestFailed)
            when (requestFailed.Status == (int)HttpStatusCode.NotFound)
        {
            // A 404 means the runbook has no test job and is reported as null rather than as an
            // error. Any other failure, including other request errors, falls through to the
            // wrapping handler below.
            return null;
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task ResumeTestJobAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Resume, stop and suspend return nothing and only wrap failures, so callers must
            // query the job again to see its new state.
            await _resource.ResumeTestJobAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task StopTestJobAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await _resource.StopTestJobAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }

    /// <inheritdoc />
    public async Task SuspendTestJobAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await _resource.SuspendTestJobAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            throw new AzureIntegrationException(exception.Message, exception);
        }
    }
}
