/*
 * Talks to Azure DevOps through its REST client libraries. Each call authenticates with basic
 * credentials that have an empty user name and use the profile's personal access token as the
 * password. Connect copies the signed-in user's avatar, display name and email into the stored
 * profile, and GetAllRepositories maps every repository the server returns into a
 * GitRemoteRepository. Each call opens and disposes its own connection, so no connection outlives
 * a call, and every failure comes out as a VersionControlException.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Extensions;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.Profile.Client;
using Microsoft.VisualStudio.Services.WebApi;
using GitRepository = Microsoft.TeamFoundation.SourceControl.WebApi.GitRepository;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class AzureDevopsClient : IGitHostClient
{
    public AzureDevopsClient(GitHostProfile profile)
    {
        // A null profile fails here, so every later member can read Profile without a null check.
        Ensure.Any.IsNotNull(profile, nameof(profile));
        Profile = profile;
    }

    public GitHostProfile Profile { get; }

    public async Task<GitHostProfile> Connect()
    {
        try
        {
            var credentials = new VssBasicCredential(string.Empty, Profile.PersonalAccessToken);
            // Forces https and sets Port to -1, which UriBuilder treats as the scheme's default
            // port, so a host stored with http or an explicit port still connects over https on
            // port 443.
            var builder = new UriBuilder(Profile.HostDomain) { Scheme = Uri.UriSchemeHttps, Port = -1 };
            using (var connection = new VssConnection(builder.Uri, credentials))
            using (var profileClient = connection.GetClient<ProfileHttpClient>())
            {
                var context = new Microsoft.VisualStudio.Services.Profile.ProfileQueryContext(
                    Microsoft.VisualStudio.Services.Profile.AttributesScope.Core,
                    Microsoft.VisualStudio.Services.Profile.CoreProfileAttributes.All);

                var userProfile = await profileClient.GetProfileAsync(context);

                // A profile without an avatar leaves the avatar empty.
                Profile.Avatar = userProfile.Avatar?.Value?.ToBase64String() ?? string.Empty;
                Profile.UserName = userProfile.DisplayName ?? string.Empty;
                Profile.Email = userProfile.EmailAddress ?? string.Empty;

                // The same profile instance is changed in place and returned, so callers already
                // holding it see the new values too.
                return Profile;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including bad credentials, becomes a
            // VersionControlException. Only the message text is kept, not the original exception.
            throw new VersionControlException("Failed to connect to Azure DevOps. " + ex.Message);
        }
    }

    public async Task<List<GitRemoteRepository>> GetAllRepositories()
    {
        try
        {
            var credentials = new VssBasicCredential(string.Empty, Profile.PersonalAccessToken);
            var builder = new UriBuilder(Profile.HostDomain) { Scheme = Uri.UriSchemeHttps, Port = -1 };
            using (var connection = new VssConnection(builder.Uri, credentials))
            using (var gitClient = connection.GetClient<GitHttpClient>())
            {
                // ToList runs CreateRepository while still inside the try and the using block, so
                // a malformed repository entry is reported as a VersionControlException and the
                // connection is still open while mapping.
                return (await gitClient.GetRepositoriesAsync()).Select(CreateRepository).ToList();
            }
        }
        catch (Exception ex)
        {
            throw new VersionControlException("Failed to retrieve repositories from Azure DevOps. " + ex.Message);
        }
    }

    private static GitRemoteRepository CreateRepository(GitRepository repo)
    {
        // IsPrivate is true only for Private project visibility; any other visibility gives false.
        return new GitRemoteRepository(repo.Name)
                   {
                       HttpsUri = new Uri(repo.RemoteUrl, UriKind.Absolute),
                       ProjectName = repo.ProjectReference.Name,
                       IsFork = repo.IsFork,
                       IsPrivate = repo.ProjectReference.Visibility == Microsoft.TeamFoundation.Core.WebApi.ProjectVisibility.Private
                   };
    }
}
