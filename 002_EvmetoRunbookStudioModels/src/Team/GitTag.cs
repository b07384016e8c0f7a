/*
 * Holds one tag of a repository: its names, the SHA of the tagged object and an optional
 * annotation. The annotation stays private, so only IsAnnotated and IsEquivalentTo read it.
 * CanonicalNameComparer matches tags by canonical name alone, while IsEquivalentTo also compares
 * the target and the annotation, so a tag moved to another commit is the same for lookup but not
 * equivalent.
 */
namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A tag of a repository. CommitId is the SHA of the tagged object; a lightweight tag has no
    /// annotation.
    /// </summary>
    public sealed class GitTag
    {
        private readonly GitTagAnnotation? _annotation;

        public GitTag(GitRepository repository, string canonicalName, string friendlyName, string commitId, GitTagAnnotation? annotation)
        {
            ArgumentNullException.ThrowIfNull(repository);
            ArgumentNullException.ThrowIfNull(canonicalName);
            ArgumentNullException.ThrowIfNull(friendlyName);

            Repository = repository;
            CanonicalName = canonicalName;
            FriendlyName = friendlyName;
            CommitId = commitId;
            // A null annotation marks a lightweight tag.
            _annotation = annotation;
        }

        /// <summary>
        /// Equal when the canonical names are equal (ordinal).
        /// </summary>
        public static IEqualityComparer<GitTag> CanonicalNameComparer { get; } = new OrdinalKeyComparer<GitTag>(x => x.CanonicalName);

        public string CanonicalName { get; }

        public string CommitId { get; }

        public string FriendlyName { get; }

        public bool IsAnnotated => _annotation is not null;

        public GitRepository Repository { get; }

        public bool IsEquivalentTo(GitTag? other)
        {
            // Two lightweight tags give null on both sides of each annotation check, so only names
            // and CommitId decide; an annotated tag with an empty message still differs from a
            // lightweight one, since an empty string is not null.
            return other is not null
                   && CanonicalName == other.CanonicalName
                   && FriendlyName == other.FriendlyName
                   && CommitId == other.CommitId
                   && _annotation?.Message == other._annotation?.Message
                   && _annotation?.Tagger.Name == other._annotation?.Tagger.Name
                   && _annotation?.Tagger.Email == other._annotation?.Tagger.Email
                   && _annotation?.Tagger.When == other._annotation?.Tagger.When;
        }

        public override string ToString() => FriendlyName;
    }
}
