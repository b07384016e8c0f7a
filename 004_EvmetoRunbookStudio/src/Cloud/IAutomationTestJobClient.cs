using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Represents a resource client for an Automation Job resource.
/// </summary>
public interface IAutomationTestJobClient
{
    Task<AutomationJobStream?> GetJobStreamAsync(string jobStreamId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike GetJobStreamsAsync on IAutomationJobClient, this takes no filter and no cancellation
    /// token.
    /// </summary>
    Task<IList<AutomationJobStream>?> GetJobStreamsAsync();

    /// <summary>
    /// Resume, stop and suspend take no job id, so they act on this client's own test job.
    /// </summary>
    Task ResumeTestJobAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Invoke the <see cref="AutomationTestJob"/> to the specified host.
    /// </summary>
    Task<AutomationTestJob?> StartJobAsync(IDictionary<string, string>? parameters, string runOn, CancellationToken cancellationToken = default);

    Task StopTestJobAsync(CancellationToken cancellationToken = default);

    Task SuspendTestJobAsync(CancellationToken cancellationToken = default);

    Task<AutomationTestJob?> TestTestJobAsync();
}
