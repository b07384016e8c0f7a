namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Starts another runbook as a child.
    /// </summary>
    public sealed class InvokeRunbookActivity : InvocationActivity
    {
        public InvokeRunbookActivity(string name, InvokeRunbookActivityType runbookType, string entityId)
            : base(name, runbookType, entityId)
        {
        }
    }
}
