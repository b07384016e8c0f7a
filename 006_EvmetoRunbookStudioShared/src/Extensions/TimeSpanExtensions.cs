using System;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <title>TimeSpanExtensions Class</title>
    /// <summary>
    /// This class offers the extension to the TimeSpan which use throughout the
    /// project's wide.
    /// </summary>
    public static class TimeSpanExtensions
    {
        /// <title>TrimMilliseconds</title>
        /// <summary>
        /// Removes the milliseconds component of a timespan
        /// </summary>
        /// <seealso cref="System.TimeSpan" />
        /// <param name="source">the timespan you want to operate on</param>
        /// <example>
        ///  <code>
        /// var trimmedTimespan = timespan.TrimMilliseconds();
        /// var trimmedTime = DateTime.Now.TimeOfDay.TrimMilliseconds();
        /// </code>
        /// </example>
        /// <returns>a timespan without any millisecond precision</returns>
        public static TimeSpan TrimMilliseconds(this TimeSpan source)
        {
            // Days are kept and sub-second ticks are dropped. For example 1.02:03:04.567 becomes
            // 1.02:03:04.
            return new TimeSpan(source.Days, source.Hours, source.Minutes, source.Seconds, 0);
        }

        /// <title>TrimSeconds</title>
        /// <summary>
        /// Removes the seconds component of a timespan
        /// </summary>
        /// <seealso cref="System.TimeSpan" />
        /// <param name="source">the timespan you want to operate on</param>
        /// <example>
        ///  <code>
        /// var trimmedTimespan = timespan.TrimSeconds();
        /// var trimmedTime = DateTime.Now.TimeOfDay.TrimSeconds();
        /// </code>
        /// </example>
        /// <returns>a timespan without any second precision</returns>
        public static TimeSpan TrimSeconds(this TimeSpan source)
        {
            return new TimeSpan(source.Days, source.Hours, source.Minutes, 0, 0);
        }
    }
}
