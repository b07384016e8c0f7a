/*
 * Void visitor over the three invocation activity types: runbook, command and smart.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IInvocationActivityTypeVisitor
    {
        void Visit(InvokeRunbookActivityType activityType);
        void Visit(CommandActivityType activityType);
        void Visit(SmartActivityType activityType);
    }
}
