// Stand-in for the control library's selection types that 001's Range refers to: IRange, Selection
// (writes its text through the document) and SelectionCollapseDirection.
namespace Infragistics.Documents.RichText
{
    public interface IRange
    {
        int Start { get; }

        int End { get; }
    }

    public enum SelectionCollapseDirection
    {
        Start,
        End
    }

    internal sealed class Selection
    {
        private readonly RichTextDocument _document;

        internal Selection(RichTextDocument document, int start, int end)
        {
            _document = document;
            Range = new Range(this, document, start, end);
        }

        internal Range Range { get; }

        /// <summary>Replaces the selected text and collapses the selection after the new text.</summary>
        internal void SetSelectedText(string text, bool keepSelected)
        {
            int start = Range.Start;
            _document.SetTextInSpan(Range.DocumentSpan, text, null);
            int end = start + (text ?? string.Empty).Length;
            Range.SetRange(keepSelected ? start : end, end);
        }
    }
}
