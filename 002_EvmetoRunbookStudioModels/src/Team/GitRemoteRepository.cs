namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A repository on a Git host that can be cloned.
    /// </summary>
    public sealed class GitRemoteRepository
    {
        public GitRemoteRepository(string name)
        {
            Name = name;
        }

        public Uri? HttpsUri { get; set; }

        public bool IsFork { get; set; }

        public bool IsPrivate { get; set; }

        public string Name { get; }

        /// <summary>
        /// The login of the user or organization that owns it (GitHub).
        /// </summary>
        public string Owner { get; set; } = string.Empty;

        /// <summary>
        /// The project it belongs to (Azure DevOps).
        /// </summary>
        public string ProjectName { get; set; } = string.Empty;

        public override string ToString() => Name;
    }
}
