/*
 * Git hosting providers with display names in Description, where Unknown is zero.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models.Team
{
    public enum GitProvider
    {
        [Description("Unknown")]
        Unknown = 0,
        /// <summary>
        /// The values after Unknown are numbered implicitly from 1 to 8, so inserting a member
        /// shifts every later number. GitHub is 2 here but 1 in GitHost, so casting between the two
        /// enums does not map matching names.
        /// </summary>
        [Description("Azure DevOps")]
        AzureDevOps,
        [Description("GitHub")]
        GitHub,
        [Description("GitHub Enterprise")]
        GitHubEnterprise,
        [Description("GitLab")]
        GitLab,
        [Description("GitLab Self-Managed")]
        GitLabSelfManaged,
        [Description("Bitbucket")]
        Bitbucket,
        [Description("Bitbucket Server")]
        BitbucketServer,
        /// <summary>
        /// Any other Git server.
        /// </summary>
        [Description("Git")]
        Generic
    }
}
