namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// One entry of a job's output, error, warning or other stream.
    /// </summary>
    public sealed class AutomationJobStream
    {
        public AutomationJobStream(string jobStreamId)
        {
            JobStreamId = jobStreamId;
        }

        /// <summary>
        /// Compares streams by JobStreamId alone (ordinal), so a stream read again is not taken
        /// as new.
        /// </summary>
        public static IEqualityComparer<AutomationJobStream> JobStreamIdComparer { get; } = new OrdinalKeyComparer<AutomationJobStream>(x => x.JobStreamId);

        public DateTimeOffset? CreateTime { get; set; }

        public string JobStreamId { get; }

        public string StreamText { get; set; } = string.Empty;

        public JobStreamType StreamType { get; set; }

        public string Summary { get; set; } = string.Empty;
    }
}
