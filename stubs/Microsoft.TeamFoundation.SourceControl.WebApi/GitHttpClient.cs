// Stand-in for the Git client of the Azure DevOps client packages
// (Microsoft.TeamFoundation.SourceControl.WebApi.GitHttpClient and GitRepository, and
// Microsoft.TeamFoundation.Core.WebApi.TeamProjectReference and ProjectVisibility). Repositories
// come from DevOpsServerStore, for a signed-in user only.
namespace Microsoft.TeamFoundation.Core.WebApi
{
    public enum ProjectVisibility
    {
        Private = 0,
        Public = 2
    }

    public class TeamProjectReference
    {
        public string? Name { get; set; }

        public ProjectVisibility Visibility { get; set; }
    }
}

namespace Microsoft.TeamFoundation.SourceControl.WebApi
{
    using Microsoft.TeamFoundation.Core.WebApi;
    using Microsoft.VisualStudio.Services.Common;
    using Microsoft.VisualStudio.Services.WebApi;

    public class GitRepository
    {
        public string? Name { get; set; }

        public string? RemoteUrl { get; set; }

        public bool IsFork { get; set; }

        public TeamProjectReference? ProjectReference { get; set; }
    }

    public class GitHttpClient(Uri baseUrl, VssCredentials credentials) : VssHttpClientBase(baseUrl, credentials)
    {
        /// <summary>
        /// The include flags, userState and cancellationToken are ignored in this stub, whereas the
        /// real client sends the flags to the service as query options.
        /// </summary>
        public Task<List<GitRepository>> GetRepositoriesAsync(bool? includeLinks = null, bool? includeAllUrls = null, bool? includeHidden = null, object? userState = null, CancellationToken cancellationToken = default)
        {
            DevOpsServerStore.SignIn(BaseAddress, Credentials);
            return Task.FromResult(DevOpsServerStore.RepositoriesOf(BaseAddress));
        }
    }
}
