/*
 * ReactiveUI-only converter that turns a Git file status into a single display character. The
 * private TryConvert picks an HTML numeric character reference, and the public TryConvert decodes
 * it with WebUtility.HtmlDecode. The index and working-directory forms of a change share one
 * symbol.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class GitFileStatusToStringConverter : BindingTypeConverter<GitFileStatus, string>
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// The hint is ignored, and the work goes to the private two-argument overload.
        /// </summary>
        public override bool TryConvert(GitFileStatus from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            if(TryConvert(from, out var symbol))
            {
                // HtmlDecode changes the entity text into the one character it names, ready for a
                // text element to draw.
                result = WebUtility.HtmlDecode(symbol);
                return true;
            }

            // Statuses with no symbol give an empty string and false.
            result = string.Empty;
            return false;
        }

        private static bool TryConvert(GitFileStatus from, [NotNullWhen(true)] out string result)
        {
            // A plain switch on exact values. A status that combines several flags matches no case
            // and ends up in the default.
            switch (from)
            {
                case GitFileStatus.NewInIndex:
                case GitFileStatus.NewInWorkdir:
                    result = "&#xE109;";
                    return true;

                case GitFileStatus.DeletedFromIndex:
                case GitFileStatus.DeletedFromWorkdir:
                    result = "&#xE108;";
                    return true;

                case GitFileStatus.ModifiedInIndex:
                case GitFileStatus.ModifiedInWorkdir:
                    result = "&#xE104;";
                    return true;

                case GitFileStatus.RenamedInIndex:
                case GitFileStatus.RenamedInWorkdir:
                    result = "&#xE111;";
                    return true;

                // The type-change symbol is the same entity the change-kind converter uses for
                // conflicts.
                case GitFileStatus.TypeChangeInWorkdir:
                    result = "&#xE171;";
                    return true;

                default:
                    result = string.Empty;
                    return false;
            }
        }
    }
}
