namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// One Visit per activity kind; command and invoke-runbook activities both arrive as invocations.
    /// </summary>
    public interface IActivityVisitor
    {
        void Visit(IInvocationActivity activity);

        void Visit(IInlineScriptActivity activity);

        void Visit(IJunctionActivity activity);

        void Visit(IWorkflowScriptActivity activity);
    }
}
