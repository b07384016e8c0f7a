namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Activity visitor interface
    /// </summary>
    /// <typeparam name="T">Type of output</typeparam>
    /// <remarks>
    /// This can be used for a number of purposes:
    /// - serialization
    /// - modelling activities in Dagre
    /// - See: https://en.wikipedia.org/wiki/Visitor_pattern
    /// </remarks>
    public interface IActivityVisitor<out T>
    {

        /// <summary>
        /// Visit a command activity
        /// </summary>
        /// <param name="activity">Command activity object</param>
        /// <returns>visitor result</returns>
        T Visit(CommandActivity activity);

        /// <summary>
        /// Visit an invoke runbook activity
        /// </summary>
        /// <param name="activity">Invoke runbook activity</param>
        /// <returns>visitor result</returns>
        T Visit(InvokeRunbookActivity activity);

        /// <summary>
        /// Visit a workflow script activity
        /// </summary>
        /// <param name="activity">Workflow script activity</param>
        /// <returns>Visitor result</returns>
        T Visit(WorkflowScriptActivity activity);

        /// <summary>
        /// Visit a junction activity
        /// </summary>
        /// <param name="activity">Junction activity</param>
        /// <returns>visitor result</returns>
        T Visit(JunctionActivity activity);

        /// <summary>
        /// Visit an inline script activity
        /// </summary>
        /// <param name="activity">Inline script activity</param>
        /// <returns>visitor result</returns>
        T Visit(InlineScriptActivity activity);

        /// <summary>
        /// Visit an slim orchestrator smart activity
        /// </summary>
        /// <param name="activity">SmartActivity</param>
        /// <returns>Visitor result</returns>
        T Visit(SmartActivity activity);
    }
}
