// Stand-in for the control library's RichTextDocument: holds its node tree (root, body, paragraphs, runs)
// and the text it loads from RTF; reads and replaces text by span, keeping a version chain so 001's Range
// can move its offsets across edits.
using System;
using System.IO;
using System.Text;

namespace Infragistics.Documents.RichText
{
    public class RichTextDocument
    {
        public RichTextDocument()
        {
            RootNode = new DocumentRootNode(this);
            CurrentVersion = new RichTextDocumentVersion(0);
        }

        public DocumentRootNode RootNode { get; }

        internal RichTextDocumentVersion CurrentVersion { get; private set; }

        /// <summary>Raised after nodes were added to or removed from the document's tree.</summary>
        internal event EventHandler NodesChanged;

        /// <summary>
        /// Replaces the body with the paragraphs of the RTF read from the stream (plain text, one run
        /// per paragraph; fonts, colours and tables of the RTF are skipped).
        /// </summary>
        public void LoadFromRtf(Stream stream)
        {
            CoreUtilities.ValidateNotNull(stream, "stream");
            string rtf;
            using (StreamReader reader = new StreamReader(stream, Encoding.Latin1, false, 4096, true))
                rtf = reader.ReadToEnd();

            int oldLength = GetText().Length;
            SetBodyText(RtfReader.ToPlainText(rtf), null);
            CurrentVersion = CurrentVersion.Next(0, oldLength, GetText().Length);
        }

        /// <summary>Returns the document's text in the span; paragraphs end with '\n'.</summary>
        internal string GetTextInSpan(DocumentSpan span, string paragraphSeparator)
        {
            string text = GetText();
            int start = Math.Max(0, Math.Min(span.Start, text.Length));
            int end = Math.Max(start, Math.Min(span.End, text.Length));
            string result = text.Substring(start, end - start);
            return paragraphSeparator == null ? result : result.Replace("\n", paragraphSeparator);
        }

        /// <summary>
        /// Replaces the span's text. The body is rebuilt as one run per paragraph with the given
        /// settings; the change is recorded as a new version.
        /// </summary>
        internal void SetTextInSpan(DocumentSpan span, string value, CharacterSettings settings)
        {
            string text = GetText();
            int start = Math.Max(0, Math.Min(span.Start, text.Length));
            int end = Math.Max(start, Math.Min(span.End, text.Length));
            value = value ?? string.Empty;

            string newText = text.Substring(0, start) + value + text.Substring(end);
            if (newText.EndsWith("\n", StringComparison.Ordinal))
                newText = newText.Substring(0, newText.Length - 1);

            SetBodyText(newText, settings);
            CurrentVersion = CurrentVersion.Next(start, end - start, value.Length);
        }

        internal string GetText()
        {
            StringBuilder text = new StringBuilder();
            RootNode.Body.AppendText(text);
            return text.ToString();
        }

        internal void OnNodesChanged()
        {
            NodesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetBodyText(string text, CharacterSettings settings)
        {
            RootNode.Body.ChildNodes.Clear();
            if (text.Length == 0)
                return;

            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                RunNode run = new RunNode { Settings = settings };
                run.SetText(line);
                ParagraphNode paragraph = new ParagraphNode();
                paragraph.ChildNodes.Add(run);
                RootNode.Body.ChildNodes.Add(paragraph);
            }
        }
    }

    /// <summary>A span of the document's text: start offset and length.</summary>
    public readonly struct DocumentSpan
    {
        public DocumentSpan(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; }

        public int Length { get; }

        public int End => Start + Length;
    }
}
