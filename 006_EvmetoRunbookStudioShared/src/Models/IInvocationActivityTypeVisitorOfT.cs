namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Slim Orchestrator portal activity type visitor interface
    /// </summary>
    /// <typeparam name="T">Type of output</typeparam>
    /// <remarks>
    /// This can be used for a number of purposes:
    /// - serialization
    /// - modelling activities in Dagre
    /// - See: https://en.wikipedia.org/wiki/Visitor_pattern
    /// </remarks>
    public interface IInvocationActivityTypeVisitor<T>
    {
        /// <summary>
        /// Visit an InvokeRunbookActivityType 
        /// </summary>
        /// <param name="activityType">InvokeRunbookActivityType</param>
        /// <returns>visitor result</returns>
        T Visit(InvokeRunbookActivityType activityType);

        /// <summary>
        /// Visit a CommandActivityType
        /// </summary>
        /// <param name="activityType">Command activity type</param>
        /// <returns>result</returns>
        T Visit(CommandActivityType activityType);
        
        /// <summary>
        /// Visit a SmartActivityType
        /// </summary>
        /// <param name="activityType">Disovered activity type</param>
        /// <returns>visioitor result</returns>
        T Visit(SmartActivityType activityType);
    }
}
