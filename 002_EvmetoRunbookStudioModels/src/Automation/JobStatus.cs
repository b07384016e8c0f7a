/*
 * Job status values, plus helper checks that say which control actions apply to a job in a given
 * status.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models.Automation
{
    public enum JobStatus
    {
        /// <summary>
        /// New, Activating and Submitted share the description Queued, so code that reads
        /// Description sees all three as the same text.
        /// </summary>
        [Description("Queued")]
        New,
        [Description("Queued")]
        Activating,
        Running,
        Completed,
        Failed,
        Stopped,
        Blocked,
        Suspending,
        Suspended,
        Disconnected,
        Stopping,
        Resuming,
        Removing,
        [Description("Queued")]
        Submitted,
    }

    public static class JobStatusExtensions
    {
        public static bool CanResume(this JobStatus value) => value == JobStatus.Suspended;

        /// <summary>
        /// Stop is allowed only from Running, Blocked or Suspended; for example, Suspending returns
        /// false.
        /// </summary>
        public static bool CanStop(this JobStatus value) => value switch
        {
            JobStatus.Running or JobStatus.Blocked or JobStatus.Suspended => true,
            _ => false,
        };

        public static bool CanSuspend(this JobStatus value) => value == JobStatus.Running;

        /// <summary>
        /// True only for the final states Stopped, Failed and Completed; Stopping and Removing are
        /// not counted.
        /// </summary>
        public static bool IsStopped(this JobStatus value) => value is JobStatus.Stopped or JobStatus.Failed or JobStatus.Completed;
    }
}
