using Evmeto.RunbookStudio.Shared.Helpers;

namespace Evmeto.RunbookStudio.Models.Team
{
    public static class GitProviderExtensions
    {
        /// <summary>
        /// A new, empty sign-in profile for the provider. It is named with the provider's
        /// description, the name its saved profile is looked up by. GitHub and Azure DevOps get
        /// their public host.
        /// </summary>
        public static GitHostProfile CreateDefaultProfile(this GitProvider provider)
        {
            return new GitHostProfile
            {
                ProfileName = EnumHelper.GetDescription(provider),
                HostDomain = provider switch
                {
                    GitProvider.GitHub => "github.com",
                    GitProvider.AzureDevOps => "dev.azure.com",
                    _ => string.Empty,
                },
            };
        }
    }
}
