// Stand-in for the control library's RTF import, used by RichTextDocument.LoadFromRtf: turns RTF into
// plain text (paragraphs separated by '\n'); groups that carry no text (font and colour tables, style
// sheets, document info, pictures, \* destinations) are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Infragistics.Documents.RichText
{
    internal static class RtfReader
    {
        private static readonly HashSet<string> SkippedDestinations = new HashSet<string>(StringComparer.Ordinal)
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "headerl", "headerr",
            "footerl", "footerr", "listtable", "listoverridetable", "rsidtbl", "generator", "xmlnstbl",
            "themedata", "colorschememapping", "latentstyles", "datastore", "object", "filetbl", "revtbl"
        };

        internal static string ToPlainText(string rtf)
        {
            StringBuilder text = new StringBuilder();
            Stack<(bool Skip, int UnicodeSkip)> groups = new Stack<(bool, int)>();
            bool skip = false;
            int unicodeSkip = 1;
            int pendingSkip = 0;
            Encoding codePage = Encoding.Latin1;
            List<byte> bytes = new List<byte>();

            void FlushBytes()
            {
                if (bytes.Count == 0)
                    return;
                if (!skip)
                    text.Append(codePage.GetString(bytes.ToArray()));
                bytes.Clear();
            }

            void Append(string value)
            {
                FlushBytes();
                if (pendingSkip > 0)
                {
                    pendingSkip--;
                    return;
                }

                if (!skip)
                    text.Append(value);
            }

            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                switch (c)
                {
                    case '{':
                        FlushBytes();
                        groups.Push((skip, unicodeSkip));
                        i++;
                        break;
                    case '}':
                        FlushBytes();
                        if (groups.Count > 0)
                            (skip, unicodeSkip) = groups.Pop();
                        i++;
                        break;
                    case '\r':
                    case '\n':
                        i++;
                        break;
                    case '\\':
                        i = ReadControl(rtf, i + 1, out string word, out int? parameter, out char symbol);
                        if (word == null)
                        {
                            switch (symbol)
                            {
                                case '\\':
                                case '{':
                                case '}':
                                    Append(symbol.ToString());
                                    break;
                                case '~':
                                    Append("\u00A0");
                                    break;
                                case '_':
                                    Append("\u2011");
                                    break;
                                case '*':
                                    skip = true;
                                    break;
                                case '\'':
                                    if (i + 2 <= rtf.Length && byte.TryParse(rtf.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
                                    {
                                        if (pendingSkip > 0)
                                            pendingSkip--;
                                        else
                                            bytes.Add(b);
                                        i += 2;
                                    }

                                    break;
                                case '\r':
                                case '\n':
                                    Append("\n");
                                    break;
                            }

                            break;
                        }

                        if (SkippedDestinations.Contains(word))
                        {
                            skip = true;
                            break;
                        }

                        switch (word)
                        {
                            // Table rows end in a paragraph break and cells in a tab, so an RTF
                            // table loads as plain tab-separated lines; the library's import
                            // builds table nodes with rows and cells instead.
                            case "par":
                            case "line":
                            case "row":
                                Append("\n");
                                break;
                            case "tab":
                            case "cell":
                                Append("\t");
                                break;
                            case "emdash":
                                Append("\u2014");
                                break;
                            case "endash":
                                Append("\u2013");
                                break;
                            case "bullet":
                                Append("\u2022");
                                break;
                            case "lquote":
                                Append("\u2018");
                                break;
                            case "rquote":
                                Append("\u2019");
                                break;
                            case "ldblquote":
                                Append("\u201C");
                                break;
                            case "rdblquote":
                                Append("\u201D");
                                break;
                            case "uc":
                                unicodeSkip = parameter ?? 1;
                                break;
                            case "u":
                                if (parameter.HasValue)
                                {
                                    FlushBytes();
                                    if (!skip)
                                        text.Append((char)(parameter.Value < 0 ? parameter.Value + 65536 : parameter.Value));
                                    pendingSkip = unicodeSkip;
                                }

                                break;
                            case "ansicpg":
                                if (parameter.HasValue)
                                    codePage = GetCodePage(parameter.Value);
                                break;
                        }

                        break;
                    default:
                        FlushBytes();
                        if (pendingSkip > 0)
                            pendingSkip--;
                        else if (!skip)
                            text.Append(c);
                        i++;
                        break;
                }
            }

            FlushBytes();
            return text.ToString().TrimEnd('\n');
        }

        /// <summary>Reads a control word (letters, optional signed number, optional space) or a control symbol.</summary>
        private static int ReadControl(string rtf, int i, out string word, out int? parameter, out char symbol)
        {
            word = null;
            parameter = null;
            symbol = '\0';
            if (i >= rtf.Length)
                return i;

            if (!char.IsLetter(rtf[i]))
            {
                symbol = rtf[i];
                return i + 1;
            }

            int start = i;
            while (i < rtf.Length && char.IsLetter(rtf[i]))
                i++;
            word = rtf.Substring(start, i - start);

            int numberStart = i;
            if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
            {
                i++;
                while (i < rtf.Length && char.IsDigit(rtf[i]))
                    i++;
                if (int.TryParse(rtf.Substring(numberStart, i - numberStart), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int value))
                    parameter = value;
            }

            if (i < rtf.Length && rtf[i] == ' ')
                i++;
            return i;
        }

        private static Encoding GetCodePage(int codePage)
        {
            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                return Encoding.GetEncoding(codePage);
            }
            catch (ArgumentException)
            {
                return Encoding.Latin1;
            }
            catch (NotSupportedException)
            {
                return Encoding.Latin1;
            }
        }
    }
}
