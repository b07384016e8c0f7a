namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Sign-in to a Git host (GitHub, Azure DevOps or another server), saved under ProfileName.
    /// Avatar is the user's picture, base64 text; it is set once the host accepted the sign-in.
    /// </summary>
    public sealed class GitHostProfile
    {
        public string Avatar { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// The host, such as github.com or https://dev.azure.com/organization.
        /// </summary>
        public string HostDomain { get; set; } = string.Empty;

        public int Id { get; set; }

        public string Password { get; set; } = string.Empty;

        public string PersonalAccessToken { get; set; } = string.Empty;

        public string ProfileName { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;
    }
}
