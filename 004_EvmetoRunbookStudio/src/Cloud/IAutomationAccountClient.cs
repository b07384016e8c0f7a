using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Represents an Automation Account resource client, which provides methods for managing
/// an Automation Account's resources such as Source Control.
/// </summary>
public interface IAutomationAccountClient
{
    /// <summary>
    /// Generates an URI to an webhook that will be known to this Automation Account
    /// </summary>
    Task<Uri?> GenerateUriWebhookAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Resumes a suspended Runbook Job
    /// </summary>
    /// <param name="jobName">Name of the job. This is the Job Id,
    /// not the Automation Account's name for the job</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<Result> ResumeRunbookJobAsync(string jobName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues a command to create and begin a job from a specified Runbook.
    /// </summary>
    /// <param name="runbook">The Runbook from which to start a Job</param>
    /// <param name="hostName">Host on which to run the Job</param>
    /// <param name="parameters">Any parameters for the Runbook.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<Result<AutomationRunbookJob>> StartRunbookJobAsync(AutomationRunbook runbook, string hostName, IDictionary<string, string>? parameters,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops a non-terminated Job
    /// </summary>
    /// <param name="jobName">Name of the job. This is the Job Id,
    /// not the Automation Account's name for the job</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<Result> StopRunbookJobAsync(string jobName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Suspends an executing Runbook Job
    /// </summary>
    /// <param name="jobName">Name of the job. This is the Job Id,
    /// not the Automation Account's name for the job</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<Result> SuspendRunbookJobAsync(string jobName, CancellationToken cancellationToken = default);
}
