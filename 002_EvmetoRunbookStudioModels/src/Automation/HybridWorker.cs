/*
 * Hybrid worker entity whose credential name and group type start as empty strings after
 * construction, never null.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class HybridWorker : AutomationEntity
    {
        public HybridWorker(string name)
            : base(name)
        {
            CredentialName = string.Empty;
            GroupType = string.Empty;
        }

        public string CredentialName { get; set; }

        public string GroupType { get; set; }
    }
}
