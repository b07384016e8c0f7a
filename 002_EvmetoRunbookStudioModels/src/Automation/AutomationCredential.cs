/*
 * A credential asset of an automation account: a user name and password, both empty until set.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class AutomationCredential : AutomationEntity
    {
        public AutomationCredential(string name)
            : base(name)
        {
        }

        public string Password { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;
    }
}
