namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A stash of a repository. Its canonical name is its place in the stash list, stash@{n}.
    /// </summary>
    public sealed class GitStash
    {
        public GitStash(GitRepository repository, string canonicalName, string message)
        {
            ArgumentNullException.ThrowIfNull(repository);
            ArgumentNullException.ThrowIfNull(canonicalName);

            Repository = repository;
            CanonicalName = canonicalName;
            Message = message ?? string.Empty;
        }

        /// <summary>
        /// Equal when the canonical names are equal (ordinal).
        /// </summary>
        public static IEqualityComparer<GitStash> CanonicalNameComparer { get; } = new OrdinalKeyComparer<GitStash>(x => x.CanonicalName);

        public string CanonicalName { get; }

        /// <summary>
        /// A stash has no shorter name than stash@{n}.
        /// </summary>
        public string FriendlyName => CanonicalName;

        public string Message { get; }

        public GitRepository Repository { get; }

        public bool IsEquivalentTo(GitStash? other)
        {
            return other is not null
                   && CanonicalName == other.CanonicalName
                   && Message == other.Message;
        }
    }
}
