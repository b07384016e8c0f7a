/*
 * Visitor with six void Visit overloads, one per concrete activity type, taken by
 * IGraphicalRunbook.Accept.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IActivityVisitor
    {
        void Visit(CommandActivity activity);
        void Visit(InvokeRunbookActivity activity);
        void Visit(WorkflowScriptActivity activity);
        void Visit(JunctionActivity activity);
        void Visit(InlineScriptActivity activity);
        void Visit(SmartActivity activity);
    }
}
