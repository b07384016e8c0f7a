namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A remote of a repository, known by its name (origin, upstream).
    /// </summary>
    public sealed class GitRemote
    {
        public GitRemote(GitRepository repository, string name)
        {
            ArgumentNullException.ThrowIfNull(repository);
            ArgumentNullException.ThrowIfNull(name);

            Repository = repository;
            Name = name;
        }

        /// <summary>
        /// Equal when the names are equal (ordinal).
        /// </summary>
        public static IEqualityComparer<GitRemote> Comparer { get; } = new OrdinalKeyComparer<GitRemote>(x => x.Name);

        public string Name { get; }

        public Uri? PushUrl { get; set; }

        public GitRepository Repository { get; }

        /// <summary>
        /// The fetch address.
        /// </summary>
        public Uri? Url { get; set; }

        public bool IsEquivalentTo(GitRemote? other)
        {
            return other is not null
                   && Name == other.Name
                   && Url == other.Url
                   && PushUrl == other.PushUrl;
        }

        public override string ToString() => Name;
    }
}
