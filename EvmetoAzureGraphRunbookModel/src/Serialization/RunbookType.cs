namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Kind of runbook a container holds; written by name.
    /// </summary>
    public enum RunbookType
    {
        Unknown,
        Graph,
    }
}
