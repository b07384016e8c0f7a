/*
 * Where a Git server is hosted, with display names in Description; OnPremises has no Description.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models.Team
{
    public enum GitHost
    {
        OnPremises,

        [Description("GitHub")]
        GitHub,

        [Description("GitHub Enterprise")]
        GitHubEnterprise,

        [Description("Azure DevOps")]
        AzureDevOps
    }
}
