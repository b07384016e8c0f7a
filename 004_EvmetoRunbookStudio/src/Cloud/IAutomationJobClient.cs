using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Represents a resource client for an Automation Job resource.
/// </summary>

public interface IAutomationJobClient
{
    Task<AutomationJobStream?> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default);

    Task <IList<AutomationJobStream>?> GetJobStreamsAsync(string? filter = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the stream lookups, these job calls take no job id and no cancellation token.
    /// </summary>
    Task<AutomationRunbookJob?> GetRunbookJob();

    Task ResumeJob();

    Task StopJob();

    Task SuspendJob();
}
