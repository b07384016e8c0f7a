// Stand-in for the profile client of the Azure DevOps client packages
// (Microsoft.VisualStudio.Services.Profile.Client.ProfileHttpClient and, in
// Microsoft.VisualStudio.Services.Profile, Profile, Avatar, ProfileQueryContext, AttributesScope and
// CoreProfileAttributes). The signed-in profile comes from DevOpsServerStore.
namespace Microsoft.VisualStudio.Services.Profile
{
    public enum AttributesScope
    {
        Core = 1
    }

    [Flags]
    public enum CoreProfileAttributes
    {
        All = 0xFFFF
    }

    public class ProfileQueryContext(AttributesScope scope, CoreProfileAttributes coreAttributes)
    {
        public AttributesScope Scope { get; } = scope;

        public CoreProfileAttributes CoreAttributes { get; } = coreAttributes;
    }

    public class Avatar
    {
        public byte[]? Value { get; set; }
    }

    public class Profile
    {
        public string? DisplayName { get; set; }

        public string? EmailAddress { get; set; }

        public Avatar? Avatar { get; set; }
    }
}

namespace Microsoft.VisualStudio.Services.Profile.Client
{
    using Microsoft.VisualStudio.Services.Common;
    using Microsoft.VisualStudio.Services.WebApi;

    public class ProfileHttpClient(Uri baseUrl, VssCredentials credentials) : VssHttpClientBase(baseUrl, credentials)
    {
        /// <summary>The signed-in user's profile with all its core attributes (the only query the program makes).</summary>
        public Task<Profile> GetProfileAsync(ProfileQueryContext profileQueryContext, object? userState = null, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(profileQueryContext);
            var profile = DevOpsServerStore.SignIn(BaseAddress, Credentials);
            return Task.FromResult(new Profile
            {
                DisplayName = profile.DisplayName,
                EmailAddress = profile.EmailAddress,
                Avatar = profile.Avatar is null ? null : new Avatar { Value = profile.Avatar.Value?.ToArray() }
            });
        }
    }
}
