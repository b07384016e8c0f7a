namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// An activity of a graph runbook, as the activity visitor sees it.
    /// </summary>
    public interface IActivity
    {
        string Name { get; }

        string EntityId { get; }

        void Accept(IActivityVisitor visitor);
    }

    /// <summary>
    /// An activity that calls a command or a runbook.
    /// </summary>
    public interface IInvocationActivity : IActivity
    {
    }

    public interface IInlineScriptActivity : IActivity
    {
    }

    public interface IJunctionActivity : IActivity
    {
    }

    public interface IWorkflowScriptActivity : IActivity
    {
    }
}
