namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A GitHub organization: Name is the display name, Login the account name repositories are
    /// owned by.
    /// </summary>
    public sealed class GitHubOrganization
    {
        public GitHubOrganization(string name)
        {
            Name = name;
        }

        public string Login { get; set; } = string.Empty;

        public string Name { get; }

        public override string ToString() => Name;
    }
}
