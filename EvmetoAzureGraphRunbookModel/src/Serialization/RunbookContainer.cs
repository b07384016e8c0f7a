namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// The outer object of a graph runbook file: the runbook definition as JSON text, and the
    /// runbook type, which is null when the file names none.
    /// </summary>
    public sealed class RunbookContainer
    {
        public string RunbookDefinition { get; set; }

        public RunbookType? RunbookType { get; set; }
    }
}
