/*
 * ReactiveUI-only converter that turns a Git change kind into a single display character. The
 * private TryConvert picks an HTML numeric character reference for each known kind. The public
 * TryConvert then decodes it with WebUtility.HtmlDecode into the actual character.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class GitChangeToStringConverter : BindingTypeConverter<VersionControl.GitChangeKind, string>
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// The private overload has the same name but no hint parameter. It is chosen by parameter
        /// count.
        /// </summary>
        public override bool TryConvert(VersionControl.GitChangeKind from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            if(TryConvert(from, out var symbol))
            {
                // HtmlDecode turns text such as "&#x....;" into the one character it refers to,
                // which the bound text element then draws.
                result = WebUtility.HtmlDecode(symbol);
                return true;
            }

            // Unknown kinds give an empty string and false.
            result = string.Empty;
            return false;
        }

        /// <summary>
        /// These codes match those in the GitFileStatus string converter. Added pairs with new
        /// files, and Deleted, Modified and Renamed pair with their counterparts. Conflicted uses
        /// the same code as TypeChangeInWorkdir.
        /// </summary>
        private static bool TryConvert(VersionControl.GitChangeKind from, [NotNullWhen(true)] out string result)
        {
            switch (from)
            {
                case VersionControl.GitChangeKind.Added:
                    result = "&#xE109;";
                    return true;
                case VersionControl.GitChangeKind.Conflicted:
                    result = "&#xE171;";
                    return true;
                case VersionControl.GitChangeKind.Deleted:
                    result = "&#xE108;";
                    return true;
                case VersionControl.GitChangeKind.Modified:
                    result = "&#xE104;";
                    return true;
                case VersionControl.GitChangeKind.Renamed:
                    result = "&#xE111;";
                    return true;
                default:
                    result = string.Empty;
                    return false;
            }
        }
    }
}
