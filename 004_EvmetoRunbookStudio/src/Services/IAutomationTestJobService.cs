using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Test job state for one runbook draft; dispose it to release the job client and streams.
    /// </summary>
    public interface IAutomationTestJobService : IDisposable
    {
        /// <summary>
        /// List of runbook execution targets.
        /// </summary>
        IList<string> RunOnSources { get; }

        /// <summary>
        /// Current job status.
        /// </summary>
        JobStatus? Status { get; set; }

        /// <summary>
        /// Collection of all streams to view.
        /// </summary>
        IObservableCache<AutomationJobStream, string> Streams { get; }

        /// <summary>
        /// Current test job.
        /// </summary>
        AutomationTestJob? TestJob { get; }
        /// <summary>
        /// The draft that test jobs run against; it can be null.
        /// </summary>
        AutomationRunbookDraft? RunbookDraft { get; }

        ///<summary>
        /// Gets the last test job.
        ///</summary>
        Task<Result<AutomationTestJob?>> GetLastTestJob();

        /// <summary>
        /// Refreshes streams.
        /// </summary>
        Task RefreshJobStreams();

        ///<summary>
        /// Resumes the current job.
        ///</summary>
        Task<Result> ResumeTestJob();

        /// <summary>
        /// Starts a test job with the specified parameter values.
        /// </summary>
        Task StartTestJobAsync(IDictionary<string, string> parameterValues, string? runOn);

        ///<summary>
        /// Stops the current job.
        ///</summary>
        Task<Result> StopTestJobAsync();

        ///<summary>
        /// Suspends the current job.
        ///</summary>
        Task<Result> SuspendTestJob();

        /// <summary>
        /// Views the last test job.
        /// </summary>
        Task<Result<AutomationTestJob?>> ViewLastTestAsync(CancellationToken cancellationToken = default);
    }
}
