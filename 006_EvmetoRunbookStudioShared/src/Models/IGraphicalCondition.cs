namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Lets a condition tree be walked: a comparison or a group of conditions.
    /// </summary>
    public interface IGraphicalCondition
    {
        T Accept<T>(IGraphicalConditionVisitor<T> visitor);

        /// <summary>
        /// A copy that shares no condition or data source with this one.
        /// </summary>
        IGraphicalCondition DeepCopy();
    }
}
