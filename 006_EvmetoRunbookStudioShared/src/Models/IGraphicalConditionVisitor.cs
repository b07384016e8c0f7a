namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Graphical condition visitor interface
    /// </summary>
    /// <typeparam name="T">Return value of visitor</typeparam>
    /// <remarks>
    /// This can be used for a number of purposes:
    /// - serialization
    /// - modelling activities in Dagre
    /// - See: https://en.wikipedia.org/wiki/Visitor_pattern
    /// </remarks>
    public interface IGraphicalConditionVisitor<T>
    {
        /// <summary>
        /// A group may hold further conditions, so visitors usually recurse from here.
        /// </summary>
        T Visit(GraphicalComparisonCondition condition);
        T Visit(GraphicalConditionGroup condition);
    }
}
