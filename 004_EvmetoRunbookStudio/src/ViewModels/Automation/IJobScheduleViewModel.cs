using System;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
    /// Provides an interface for scheduled automation jobs.
    /// </summary>
    public interface IJobScheduleViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the schedule is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets the next run time.
        /// </summary>
        DateTimeOffset? NextRun { get; }

        /// <summary>
        /// Gets the schedule name.
        /// </summary>
        string ScheduleName { get; }
    }
}
