/*
 * Holds the runbook metadata that ScriptedRunbookSerializer stores as JSON in a script footer. The
 * IRunbook constructor copies the fields and turns null strings into empty ones. The parameterless
 * constructor lets Json.NET create instances when a footer is read.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class ScriptedRunbookInfo
    {
        public ScriptedRunbookInfo(IRunbook runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            Description = runbook.Description ?? string.Empty;
            Id = runbook.Id ?? string.Empty;
            LogActivityTrace = runbook.LogActivityTrace;
            LogProgress = runbook.LogProgress;
            LogVerbose = runbook.LogVerbose;
            Name = runbook.Name ?? string.Empty;
            RunbookType = runbook.RunbookType;
        }

        public ScriptedRunbookInfo()
        {
        }

        /// <summary>
        /// The string properties default to empty, so a footer that lacks a field never leaves them
        /// null.
        /// </summary>
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Id is set by the runbook constructor or when the footer JSON is read.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public LogActivityTrace LogActivityTrace { get; set; }
        public bool LogProgress { get; set; }
        public bool LogVerbose { get; set; }
        public string Name { get; set; } = string.Empty;
        public AutomationRunbookType RunbookType { get; set; }
    }
}
