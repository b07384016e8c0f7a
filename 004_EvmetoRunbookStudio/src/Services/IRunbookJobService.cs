/*
 * Declares a disposable service for one runbook job, exposing the job and its streams in
 * observable caches keyed by string, with refresh, resume, stop and suspend operations.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services
{
    public interface IRunbookJobService : IDisposable
    {
        /// <summary>
        /// Error, general and output streams are kept in three separate caches.
        /// </summary>
        IObservableCache<AutomationJobStream, string> ErrorStreams { get; }
        IObservableCache<AutomationJobStream, string> JobStreams { get; }
        IObservableCache<AutomationJobStream, string> OutputStreams { get; }
        AutomationRunbookJob RunbookJob { get; }

        /// <summary>
        /// Returns Task&lt;Unit&gt;, the reactive unit type that carries no value.
        /// </summary>
        Task<Unit> Refresh();

        Task ResumeJob();

        Task StopJob();

        Task SuspendJob();
    }
}
