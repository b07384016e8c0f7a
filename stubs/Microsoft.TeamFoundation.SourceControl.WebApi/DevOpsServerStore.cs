// Stand-in for the Azure DevOps server behind the Azure DevOps client packages: an in-process store
// of user profiles (found by organization address and personal access token) and Git repositories
// (by organization address). Not part of the real packages; tests fill it.
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.VisualStudio.Services.WebApi;

public static class DevOpsServerStore
{
    private static readonly object Sync = new();
    private static readonly Dictionary<(string Organization, string Token), Profile.Profile> Profiles = [];
    private static readonly Dictionary<string, List<GitRepository>> Repositories = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Lets <paramref name="personalAccessToken"/> sign in to the organization as this profile.</summary>
    public static void AddProfile(Uri organizationUrl, string personalAccessToken, Profile.Profile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        lock (Sync)
        {
            Profiles[(Key(organizationUrl), personalAccessToken)] = profile;
        }
    }

    public static void AddRepository(Uri organizationUrl, GitRepository repository)
    {
        ArgumentNullException.ThrowIfNull(repository);
        lock (Sync)
        {
            var key = Key(organizationUrl);
            if (!Repositories.TryGetValue(key, out var list))
            {
                Repositories[key] = list = [];
            }

            list.Add(repository);
        }
    }

    public static void Clear()
    {
        lock (Sync)
        {
            Profiles.Clear();
            Repositories.Clear();
        }
    }

    /// <summary>The profile the credentials sign in as; any other token is refused as the server does (401).</summary>
    internal static Profile.Profile SignIn(Uri organizationUrl, VssCredentials credentials)
    {
        var token = (credentials as VssBasicCredential)?.Password ?? string.Empty;
        lock (Sync)
        {
            return Profiles.TryGetValue((Key(organizationUrl), token), out var profile)
                ? profile
                : throw new VssUnauthorizedException($"TF400813: The user is not authorized to access {organizationUrl}.");
        }
    }

    internal static List<GitRepository> RepositoriesOf(Uri organizationUrl)
    {
        lock (Sync)
        {
            return Repositories.TryGetValue(Key(organizationUrl), out var list) ? list.ToList() : [];
        }
    }

    private static string Key(Uri organizationUrl) => organizationUrl.AbsoluteUri.TrimEnd('/').ToLowerInvariant();
}
