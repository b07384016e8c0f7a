namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A name and e-mail to sign commits with, saved under ProfileName.
    /// </summary>
    public sealed class GitProfile
    {
        /// <summary>
        /// The profile named so is the default one, and can't be deleted.
        /// </summary>
        public const string DefaultProfileName = "Default";

        public GitProfile(string profileName, string name, string email)
        {
            ProfileName = profileName;
            Name = name;
            Email = email;
        }

        public string Email { get; set; }

        public int Id { get; set; }

        public bool IsDefault => string.Equals(ProfileName, DefaultProfileName, StringComparison.Ordinal);

        public string Name { get; set; }

        public string ProfileName { get; set; }

        public override string ToString() => ProfileName;
    }
}
