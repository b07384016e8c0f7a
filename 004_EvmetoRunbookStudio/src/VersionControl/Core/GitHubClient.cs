/*
 * Wraps Octokit for one GitHost profile and authenticates every request with the profile's
 * personal access token. Connect fetches the current user and downloads the avatar. It then writes
 * the user name, email and avatar back onto the same Profile instance that GetRepositoriesForUser
 * later reads. Each query builds a fresh Octokit client and maps the results to the app's
 * repository and organization models. Only AuthorizationException is turned into
 * VersionControlException; other exceptions pass through unchanged.
 */
using System.Net.Http;
using EnsureThat;
using Flurl.Http;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Extensions;
using Octokit;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitHubClient : IGitHubClient
{
    /// <summary>
    /// Octokit requires a product header on every client, and GitHub uses it as the User-Agent.
    /// </summary>
    public static readonly ProductHeaderValue ProductHeader = new ProductHeaderValue("RunbookStudio");

    public GitHubClient(GitHostProfile profile)
    {
        EnsureThat.Ensure.Any.IsNotNull(profile, nameof(profile));
        Profile = profile;
    }

    public GitHostProfile Profile { get; }

    public async Task<GitHostProfile> Connect()
    {
        try
        {
            // Builds its client inline with the same header and token that CreateClient uses.
            var client = new Octokit.GitHubClient(ProductHeader)
            {
                Credentials = new Credentials(this.Profile.PersonalAccessToken)
            };

            var user = await client.User.Current();

            // The avatar is fetched with a separate Flurl request rather than through Octokit, so
            // a failure there is not an AuthorizationException and is not wrapped.
            var avatar = await GetAvatarData(user.AvatarUrl);
            this.Profile.Avatar = avatar;
            // A missing login or email from the API becomes an empty string rather than null.
            this.Profile.UserName = user.Login ?? string.Empty;
            this.Profile.Email = user.Email ?? string.Empty;

            return this.Profile;
        }
        catch (AuthorizationException ex)
        {
            throw new VersionControlException("Failed to connect to GitHub. " + ex.Message);
        }
    }

    public async Task<List<GitRemoteRepository>> GetAllRepositories()
    {
        try
        {
            var repositories = await CreateClient().Repository.GetAllForCurrent();
            return repositories.Select(CreateRepository).ToList();
        }
        catch (AuthorizationException ex)
        {
            throw new VersionControlException(
                "Failed to retrieve repositories for " + Profile.UserName + ". " + ex.Message);
        }
    }

    public async Task<List<GitHubOrganization>> GetOrganizationsForUser()
    {
        try
        {
            var organizations = await CreateClient().Organization.GetAllForCurrent();
            return organizations.Select(CreateOrganization).ToList();
        }
        catch (AuthorizationException ex)
        {
            throw new VersionControlException(
                "Failed to retrieve organizations for " + Profile.UserName + ". " + ex.Message);
        }
    }

    public async Task<List<GitRemoteRepository>> GetRepositoriesForOrginization(string organization)
    {
        try
        {
            var repositories = await CreateClient().Repository.GetAllForOrg(organization);
            return repositories.Select(CreateRepository).ToList();
        }
        catch (AuthorizationException ex)
        {
            throw new VersionControlException(
                "Failed to retrieve repositories for " + organization + ". " + ex.Message);
        }
    }

    public async Task<List<GitRemoteRepository>> GetRepositoriesForUser()
    {
        try
        {
            // Lists repositories by the stored login name, so the result depends on
            // Profile.UserName having been set, for example by Connect. GetAllRepositories instead
            // lists them for the owner of the token.
            var repositories = await CreateClient().Repository.GetAllForUser(Profile.UserName);
            return repositories.Select(CreateRepository).ToList();
        }
        catch (AuthorizationException ex)
        {
            throw new VersionControlException(
                "Failed to retrieve repositories for " + Profile.UserName + ". " + ex.Message);
        }
    }

    private Octokit.GitHubClient CreateClient()
    {
        return new Octokit.GitHubClient(ProductHeader)
        {
            Credentials = new Credentials(Profile.PersonalAccessToken)
        };
    }

    private static GitHubOrganization CreateOrganization(Organization source)
    {
        // An organization without a display name falls back to its login for the name passed to
        // the constructor.
        return new GitHubOrganization((source.Name ?? source.Login))
        {
            Login = source.Login
        };
    }

    private static GitRemoteRepository CreateRepository(Repository source)
    {
        // The clone URL must be absolute, or the Uri constructor throws and the whole Select
        // fails. A missing owner becomes an empty string.
        return new GitRemoteRepository(source.Name)
        {
            HttpsUri = new Uri(source.CloneUrl, UriKind.Absolute),
            IsPrivate = source.Private,
            IsFork = source.Fork,
            Owner = source.Owner?.Login ?? string.Empty,
        };
    }

    private static async Task<string> GetAvatarData(string uri)
    {
        // ResponseContentRead buffers the whole body before the bytes are returned. The bytes are
        // then turned into a string by the ToBase64String extension.
        var data = await uri.GetBytesAsync(HttpCompletionOption.ResponseContentRead);
        return data.ToBase64String();
    }
}
