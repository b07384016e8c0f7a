namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Who tagged and with what message, for an annotated tag.
    /// </summary>
    public sealed class GitTagAnnotation
    {
        public GitTagAnnotation(GitSignature tagger, string message)
        {
            ArgumentNullException.ThrowIfNull(tagger);

            Tagger = tagger;
            Message = message ?? string.Empty;
        }

        public string Message { get; }

        public GitSignature Tagger { get; }
    }
}
