namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Author, committer or tagger of a Git object, and when.
    /// </summary>
    public sealed class GitSignature
    {
        public GitSignature(string name, string email, DateTimeOffset when)
        {
            ArgumentNullException.ThrowIfNull(name);
            ArgumentNullException.ThrowIfNull(email);

            Name = name;
            Email = email;
            When = when;
        }

        public string Email { get; }

        public string Name { get; }

        public DateTimeOffset When { get; }
    }
}
