namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A local or remote branch of a repository, read from Git. CanonicalName (refs/heads/main,
    /// refs/remotes/origin/main) identifies it; Tip is the SHA of its last commit.
    /// </summary>
    public sealed class GitBranch
    {
        public GitBranch(GitRepository repository, string canonicalName, string friendlyName, string tip)
        {
            ArgumentNullException.ThrowIfNull(repository);
            ArgumentNullException.ThrowIfNull(canonicalName);
            ArgumentNullException.ThrowIfNull(friendlyName);

            Repository = repository;
            CanonicalName = canonicalName;
            FriendlyName = friendlyName;
            Tip = tip;
        }

        /// <summary>
        /// Equal when the canonical names are equal (ordinal).
        /// </summary>
        public static IEqualityComparer<GitBranch> Comparer { get; } = new OrdinalKeyComparer<GitBranch>(x => x.CanonicalName);

        /// <summary>
        /// Null when there are no tracking details, which is not the same as zero commits.
        /// </summary>
        public int? AheadBy { get; set; }

        public int? BehindBy { get; set; }

        public string CanonicalName { get; }

        public string FriendlyName { get; }

        public bool IsDetached { get; set; }

        public bool IsHead { get; set; }

        public bool IsRemote { get; set; }

        public bool IsTracking { get; set; }

        public string? RemoteName { get; set; }

        public GitRepository Repository { get; }

        public string Tip { get; }

        public string TrackedBranchCanonicalName { get; set; } = string.Empty;

        public string TrackedBranchFriendlyName { get; set; } = string.Empty;

        public string? UpstreamBranchCanonicalName { get; set; }

        /// <summary>
        /// True when every value read from Git is the same, so a refresh can skip an unchanged
        /// branch.
        /// </summary>
        public bool IsEquivalentTo(GitBranch? other)
        {
            return other is not null
                   && CanonicalName == other.CanonicalName
                   && FriendlyName == other.FriendlyName
                   && Tip == other.Tip
                   && IsHead == other.IsHead
                   && IsDetached == other.IsDetached
                   && IsRemote == other.IsRemote
                   && IsTracking == other.IsTracking
                   && RemoteName == other.RemoteName
                   && TrackedBranchCanonicalName == other.TrackedBranchCanonicalName
                   && TrackedBranchFriendlyName == other.TrackedBranchFriendlyName
                   && UpstreamBranchCanonicalName == other.UpstreamBranchCanonicalName
                   && AheadBy == other.AheadBy
                   && BehindBy == other.BehindBy;
        }

        public override string ToString() => FriendlyName;
    }
}
