namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Base interface for a subset of SO Runbook Designer C# functionality
    /// </summary>
    public interface IRunbook
    {
        /// <summary>
        /// Gets or sets the description of this runbook.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets the ID of the runbook
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets or sets the logging level of activities
        /// </summary>
        LogActivityTrace LogActivityTrace { get; set; }

        /// <summary>
        /// Gets or sets whether this runbook logs progress messages to track execution of the runbook.
        /// </summary>
        /// <remarks>
        /// Defaults to false
        /// </remarks>
        bool LogProgress { get; set; }

        /// <summary>
        /// Gets or sets whether this runbook logs verbose messages to track execution of the runbook.
        /// </summary>
        /// <remarks>
        /// Defaults to false
        /// </remarks>
        bool LogVerbose { get; set; }

        /// <summary>
        /// Gets or sets the name of the runbook.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Kind of runbook, which decides how it is authored and run.
        /// </summary>
        AutomationRunbookType RunbookType { get; set; }
    }
}
