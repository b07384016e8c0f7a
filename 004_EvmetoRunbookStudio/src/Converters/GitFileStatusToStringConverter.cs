using System.Diagnostics.CodeAnalysis;
using System.Net;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Gives each file status a single symbol character, grouped exactly as the brushes in
    /// GitFileStatusToBrushConverter.
    /// </summary>
    public class GitFileStatusToStringConverter : BindingTypeConverter<GitFileStatus, string>
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        public override bool TryConvert(GitFileStatus from, object conversionHint, [NotNullWhen(true)] out string result)
        {
            if(TryConvert(from, out var symbol))
            {
                // HtmlDecode turns the stored character reference into the one character it names.
                result = WebUtility.HtmlDecode(symbol);
                return true;
            }

            result = string.Empty;
            return false;
        }

        /// <summary>
        /// Five references cover nine statuses. Any status not listed yields empty text and
        /// failure.
        /// </summary>
        private static bool TryConvert(GitFileStatus from, [NotNullWhen(true)] out string result)
        {
            switch (from)
            {
                case GitFileStatus.IndexDeleted:
                case GitFileStatus.WorkDirNew:
                    result = "&#xE109;";
                    return true;

                case GitFileStatus.IndexModified:
                case GitFileStatus.WorkDirDeleted:
                    result = "&#xE108;";
                    return true;

                case GitFileStatus.IndexNew:
                case GitFileStatus.WorkDirModified:
                    result = "&#xE104;";
                    return true;

                case GitFileStatus.IndexRenamed:
                case GitFileStatus.WorkDirRenamed:
                    result = "&#xE111;";
                    return true;

                case GitFileStatus.WorkDirTypeChanged:
                    result = "&#xE171;";
                    return true;

                default:
                    result = string.Empty;
                    return false;
            }
        }
    }
}
