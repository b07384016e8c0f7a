/*
 * Visitor contracts over the cloud resource types, with one overload per type: one interface for
 * side effects and a generic one that returns a result.
 */
namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The overload that runs is picked from the argument's compile-time type, so a caller holding
    /// a base-typed reference has to dispatch through the resource itself or cast it first.
    /// </summary>
    public interface ICloudResourceVisitor
    {
        void Visit(Automation.Subscription subscription);
        void Visit(Automation.AutomationAccount automationAccount);
        void Visit(Automation.AutomationCertificate certificate);
        void Visit(Automation.AutomationConnection connection);
        void Visit(Automation.AutomationConnectionType connectionType);
        void Visit(Automation.AutomationCredential credential);
        void Visit(Automation.HybridWorker hybridWorkerGroup);
        void Visit(Automation.AutomationJobSchedule jobSchedule);
        void Visit(Automation.AutomationRunbook runbook);
        void Visit(Automation.AutomationSchedule schedule);
        void Visit(Automation.AutomationVariable variable);
        void Visit(Automation.AutomationWebhook webhook);
    }

    /// <summary>
    /// The out modifier makes T covariant, so a visitor that returns string can be used where one
    /// that returns object is expected; a new resource type needs an overload here and in the
    /// interface above.
    /// </summary>
    public interface ICloudResourceVisitor<out T>
    {
        T Visit(Automation.Subscription subscription);
        T Visit(Automation.AutomationAccount automationAccount);
        T Visit(Automation.AutomationCertificate certificate);
        T Visit(Automation.AutomationConnection connection);
        T Visit(Automation.AutomationConnectionType connectionType);
        T Visit(Automation.AutomationCredential credential);
        T Visit(Automation.HybridWorker hybridWorkerGroup);
        T Visit(Automation.AutomationJobSchedule jobSchedule);
        T Visit(Automation.AutomationRunbook runbook);
        T Visit(Automation.AutomationSchedule schedule);
        T Visit(Automation.AutomationVariable variable);
        T Visit(Automation.AutomationWebhook webhook);
    }
}
