/*
 * Wraps one Azure Automation job resource so callers can read its output streams and job data, and
 * resume, stop or suspend the job, with SDK data mapped into the application's own models. Each
 * call goes straight to the SDK. Any exception the SDK raises is rethrown as an
 * AzureIntegrationException that keeps the original as its inner exception.
 */
using Azure;
using Azure.ResourceManager.Automation;

using Evmeto.RunbookStudio.Models.Automation;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud
{
    public sealed class AutomationJobClient(AutomationJobResource jobResource) : IAutomationJobClient
    {
        private readonly AutomationJobResource _resource = Ensure.Any.IsNotNull(jobResource);

        public async Task<AutomationJobStream> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default)
        {
            // The id check runs before the try, so an empty id throws directly rather than as an
            // AzureIntegrationException.
            _ = Ensure.String.IsNotNullOrEmpty(jobStreamId, nameof(jobStreamId));

            try
            {
                return (await _resource
                    .GetJobStreamAsync(jobStreamId, cancellationToken: cancellationToken)
                    .ConfigureAwait(false))
                    .Value
                    .MapData();
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Walks every page of streams the filter selects and collects them in memory. If
        /// enumeration fails partway, the items already gathered are dropped and the exception is
        /// thrown.
        /// </summary>
        public async Task<IList<AutomationJobStream>> GetJobStreamsAsync(string filter = default, CancellationToken cancellationToken = default)
        {
            var result = new List<AutomationJobStream>();

            try
            {
                await foreach (var streamData in _resource.GetJobStreamsAsync(filter).ConfigureAwait(false))
                {
                    result.Add(streamData.MapData());
                }
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }

            return result;
        }

        public async Task<AutomationRunbookJob> GetRunbookJob()
        {
            try
            {
                // GetAsync fetches the job's current state from Azure on each call, so nothing is
                // cached here.
                var jobData = await _resource.GetAsync().ConfigureAwait(false);
                return jobData.Value.Data.MapAutomationJobData();
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }

        public async Task ResumeJob()
        {
            try
            {
                await _resource.ResumeAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }

        public async Task StopJob()
        {
            try
            {
                await _resource.StopAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }

        public async Task SuspendJob()
        {
            try
            {
                await _resource.SuspendAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AzureIntegrationException(ex.Message, ex);
            }
        }
    }
}
