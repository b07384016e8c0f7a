// Stand-in for the control library's TextDocument (namespace Infragistics.Documents): holds the text,
// hands out immutable snapshots (TextDocumentSnapshot), edits by offset (replace, delete) and raises
// TextChanged after each edit; TextLocation and SnapshotPoint address text by line/character and offset.
// No undo history is kept, so clearing it has nothing to do.
using System;
using Infragistics.Documents.Parsing;

namespace Infragistics.Documents
{
    public class TextDocument
    {
        private string _text = string.Empty;
        private TextDocumentSnapshot? _snapshot;

        public TextDocumentSnapshot CurrentSnapshot => _snapshot ??= new TextDocumentSnapshot(this, _text);

        public event EventHandler<TextChangedEventArgs>? TextChanged;

        /// <summary>Replaces the whole text with the given one.</summary>
        public void InitializeText(string? text)
        {
            Change(0, _text.Length, text ?? string.Empty);
        }

        /// <summary>Deletes the whole text.</summary>
        public void Delete()
        {
            Change(0, _text.Length, string.Empty);
        }

        public void Delete(int start, int length)
        {
            Change(start, length, string.Empty);
        }

        /// <summary>Replaces the length characters at start with the text (inserts when length is 0).</summary>
        public void Replace(string? text, int start, int length)
        {
            Change(start, length, text ?? string.Empty);
        }

        /// <summary>No undo history is kept here, so there is nothing to clear.</summary>
        public void ClearUndoRedoHistory(bool clearRedoHistory)
        {
        }

        private void Change(int start, int length, string text)
        {
            if (start < 0 || start > _text.Length)
                throw new ArgumentOutOfRangeException(nameof(start));
            if (length < 0 || start + length > _text.Length)
                throw new ArgumentOutOfRangeException(nameof(length));
            if (length == 0 && text.Length == 0)
                return;

            TextDocumentSnapshot before = CurrentSnapshot;
            _text = _text.Substring(0, start) + text + _text.Substring(start + length);
            _snapshot = null;
            TextChanged?.Invoke(this, new TextChangedEventArgs(before, CurrentSnapshot));
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(TextDocumentSnapshot before, TextDocumentSnapshot after)
        {
            Before = before;
            After = after;
        }

        internal TextDocumentSnapshot Before { get; }

        internal TextDocumentSnapshot After { get; }
    }

    /// <summary>The document's text at one moment; later edits make new snapshots.</summary>
    public sealed class TextDocumentSnapshot
    {
        private readonly string _text;
        private LineIndex? _lines;

        internal TextDocumentSnapshot(TextDocument document, string text)
        {
            Document = document;
            _text = text;
        }

        internal TextDocument Document { get; }

        public int Length => _text.Length;

        public string GetText() => _text;

        public string GetText(int start, int length) => _text.Substring(start, length);

        /// <summary>The line and character (both zero-based) of an offset.</summary>
        public TextLocation LocationFromOffset(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, _text.Length));
            LineIndex lines = _lines ??= new LineIndex(_text);
            int line = lines.LineOf(offset);
            return new TextLocation(line, offset - lines.StartOf(line));
        }

        internal int OffsetFromLocation(TextLocation location)
        {
            LineIndex lines = _lines ??= new LineIndex(_text);
            int line = Math.Max(0, Math.Min(location.Line, lines.Count - 1));
            return Math.Min(lines.StartOf(line) + Math.Max(0, location.Character), _text.Length);
        }
    }

    public readonly struct TextLocation
    {
        public TextLocation(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }
    }

    /// <summary>An offset in one snapshot.</summary>
    public readonly struct SnapshotPoint
    {
        public SnapshotPoint(TextDocumentSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public TextDocumentSnapshot Snapshot { get; }

        public int Offset { get; }

        public static SnapshotPoint FromTextLocation(TextLocation location, TextDocumentSnapshot snapshot)
        {
            return new SnapshotPoint(snapshot, snapshot.OffsetFromLocation(location));
        }
    }
}

namespace Infragistics.Documents.Parsing
{
    /// <summary>Start offsets of the lines of a text ('\n' ends a line).</summary>
    internal sealed class LineIndex
    {
        private readonly System.Collections.Generic.List<int> _starts = new System.Collections.Generic.List<int> { 0 };

        internal LineIndex(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                    _starts.Add(i + 1);
            }
        }

        internal int Count => _starts.Count;

        internal int StartOf(int line) => _starts[line];

        internal int LineOf(int offset)
        {
            int index = _starts.BinarySearch(offset);
            return index >= 0 ? index : ~index - 1;
        }
    }
}
