// Stand-in for the control library's document versioning used by 001's Range: RichTextDocumentVersion
// (one per edit, linked to the next with the edit it made), VersionedDocumentOffset and OffsetTrackingMode.
using System;

namespace Infragistics.Documents.RichText
{
    internal sealed class RichTextDocumentVersion
    {
        private int _changeStart;
        private int _removedLength;
        private int _insertedLength;

        internal RichTextDocumentVersion(int version)
        {
            Version = version;
        }

        internal int Version { get; }

        /// <summary>The version made by the edit that followed this one; null for the current version.</summary>
        internal RichTextDocumentVersion NextVersion { get; private set; }

        internal RichTextDocumentVersion Next(int changeStart, int removedLength, int insertedLength)
        {
            _changeStart = changeStart;
            _removedLength = removedLength;
            _insertedLength = insertedLength;
            NextVersion = new RichTextDocumentVersion(Version + 1);
            return NextVersion;
        }

        /// <summary>Moves an offset of this version across the edit that made the next version.</summary>
        internal int TranslateToNext(int offset, OffsetTrackingMode mode)
        {
            if (offset < _changeStart)
                return offset;

            int changeEnd = _changeStart + _removedLength;
            if (offset > changeEnd)
                return offset - _removedLength + _insertedLength;

            // Inside or at the edges of the replaced text: Negative stays before the new text,
            // Positive moves after it. An offset at the end of the removed text always follows it.
            if (offset == changeEnd && _removedLength > 0)
                return _changeStart + _insertedLength;

            return mode == OffsetTrackingMode.Positive ? _changeStart + _insertedLength : _changeStart;
        }
    }

    internal enum OffsetTrackingMode
    {
        Negative,
        Positive
    }

    internal readonly struct VersionedDocumentOffset : IEquatable<VersionedDocumentOffset>
    {
        internal VersionedDocumentOffset(RichTextDocumentVersion version, int offset)
        {
            Version = version;
            Offset = offset;
        }

        internal RichTextDocumentVersion Version { get; }

        internal int Offset { get; }

        /// <summary>Returns this offset as it stands in the target version (later edits applied).</summary>
        internal VersionedDocumentOffset TranslateTo(RichTextDocumentVersion target, OffsetTrackingMode mode)
        {
            int offset = Offset;
            RichTextDocumentVersion version = Version;

            while (version != null && !ReferenceEquals(version, target))
            {
                offset = version.TranslateToNext(offset, mode);
                version = version.NextVersion;
            }

            return new VersionedDocumentOffset(target, offset);
        }

        public bool Equals(VersionedDocumentOffset other) => ReferenceEquals(Version, other.Version) && Offset == other.Offset;

        public override bool Equals(object obj) => obj is VersionedDocumentOffset other && Equals(other);

        public override int GetHashCode() => Offset;

        public static bool operator ==(VersionedDocumentOffset left, VersionedDocumentOffset right) => left.Equals(right);

        public static bool operator !=(VersionedDocumentOffset left, VersionedDocumentOffset right) => !left.Equals(right);

        public static bool operator <(VersionedDocumentOffset left, VersionedDocumentOffset right) => left.Offset < right.TranslateTo(left.Version, OffsetTrackingMode.Positive).Offset;

        public static bool operator >(VersionedDocumentOffset left, VersionedDocumentOffset right) => left.Offset > right.TranslateTo(left.Version, OffsetTrackingMode.Positive).Offset;
    }
}
