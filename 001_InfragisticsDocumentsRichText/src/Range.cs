using System;
using System.ComponentModel;
using System.Collections.Generic;


namespace Infragistics.Documents.RichText
{
	/// <summary>
    /// Used to represent a selection of the text in a RichTextDocument displayed in an editor like RichTextEditor
	/// </summary>
    /// <seealso cref="RichTextDocument"/>
    /// <seealso cref="Selection"/>
    /// <seealso cref="RichTextDocument.SetTextInSpan(DocumentSpan, string)"/>
    /// <seealso cref="RichTextDocument.GetTextInSpan(DocumentSpan)"/>
    /// <seealso cref="RichTextDocument.SetSel(DocumentSpan)"/>
    /// <seealso cref="ContainingDocument"/>
    /// <seealso cref="RichTextDocumentProperties.SelectedRange"/>
    /// <seealso cref="RichTextDocumentProperties.MainWorkingRange"/>
    /// <seealso cref="DocumentSpan"/>
	public class Range : IRange, INotifyPropertyChanged
	{
        private VersionedDocumentOffset _start;
        private VersionedDocumentOffset _end;
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class that represents the specified portion of text in the specified RichTextDocument.
        /// </summary>
        /// <param name="document">The document that contains the range.</param>
        /// <param name="start">The start of the range (inclusive).</param>
        /// <param name="end">The end of the range (exclusive).</param>
        public Range(RichTextDocument document, int start, int end)
        {
            CoreUtilities.ValidateNotNull(document, "document");
            this.Document = document;
            this.SetRangePrivate(start, end, false);
        }

        internal Range(Selection selection, RichTextDocument document, int start, int end)
        {
            CoreUtilities.ValidateNotNull(document, "document");
            CoreUtilities.ValidateNotNull(selection, "selection");
            this.Document = document;
            this.Selection = selection;
            this.SetRangePrivate(start, end, false);
        }

        #endregion //Constructor

        #region ToString

        /// <summary>
        /// Returns a human-readable string for this object.
        /// </summary>
        /// <returns>A human-readable string for this selection</returns>
        public override string ToString()
        {
            string format = "[{0},{1},{2},{3}]";

            // Format is [start, end, length, version of end], using the raw stored offsets, which
            // are not translated to the current version.
            return string.Format(format, this._start.Offset, this._end.Offset, this.Length, this._end.Version.Version);
        }

        #endregion //ToString

        #region Properties

            #region Internal Properties

            internal VersionedDocumentOffset EndVersioned { get { return this._end; } }

            internal VersionedDocumentOffset StartVersioned { get { return this._start; } }

            private Selection Selection { get; set; }

            #endregion //Internal Properties

            #region Public Properties

		/// <summary>
		/// Returns the character settings for the text of the selection.
		/// </summary>
		/// <remarks>
		/// If the selection has multiple character styles within it, this will be null.
		/// </remarks>
		public CharacterSettings CharacterSettings
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the ID of the character style applied to all the characters in the selection.
		/// </summary>
		/// <remarks>
		/// If null is returned then there is no one character style applied 
		/// across the entire selection. This may still be true even when
		/// an editable operation was performed on the selection and the
		/// entire selection has the same character settings which match a
		/// character style in the document because that character style may
		/// be one which was created on the fly and not actually part of the
		/// document.
		/// </remarks>
		/// <seealso cref="CharacterSettings"/>
		public string CharacterStyleId
		{
			get
			{
				return null;
			}
			set
			{
                this.RaisePropertyChanged("CharacterStyleId");
			}
		}

        /// <summary>
        /// Returns a reference to the document that contains this selection.
        /// </summary>
        public RichTextDocument Document { get; private set; }

		/// <summary>
		/// Returns a <see cref="DocumentSpan"/> representing the span of this selection.
		/// </summary>
		public DocumentSpan DocumentSpan
		{
			get { return new DocumentSpan(this.Start, this.Length); }
		}

        /// <summary>
        /// Gets or sets the position where the selection ends. If start and end are equal, the selection represents a cursor.
        /// </summary>
		/// <remarks>
		/// <para>Note: when the <see cref="End"/> is pushed before the <see cref="Start"/>, the selection will
		/// be turned inside out.</para>
		/// </remarks>
        public int End
        {
            get
            {
				return this._end.Offset; 
			}

            set
            {
				VersionedDocumentOffset newEnd = new VersionedDocumentOffset(this.Document.CurrentVersion, value);

				// Bring the stored end up to the current version first so the comparison with
				// newEnd is between offsets of the same version. Without it a stale end with the
				// same offset would compare unequal.
				this.EnsureEndVersionIsCurrent(false);

				if (this._end != newEnd)
				{
					// Only an offset change is reported; a new end that differs from the old one
					// only by version is stored silently.
					bool raiseEndChanged = newEnd.Offset != this._end.Offset;
					this._end = newEnd;

					if (raiseEndChanged)
					{
						this.RaisePropertyChanged("End");
						this.RaisePropertyChanged("Range");
					}

					this.EnsureStartVersionIsCurrent(false);

					// Keeps Start <= End: moving End before Start drags Start along, so the range
					// collapses at the new end instead of being inverted. For example with Start
					// 10, End 20, setting End to 5 gives Start 5, End 5.
					if (this._end < this._start)
					{
						bool raiseStartChanged = this._end.Offset != this._start.Offset;
						this._start = this._end;

						if (raiseStartChanged)
							this.RaisePropertyChanged("Start");
					}
				}
            }
        }

		/// <summary>
		/// Gets the length of the selection.
		/// </summary>
        public int Length
        {
            get { return this.End - this.Start; }
        }

		/// <summary>
		/// Returns an ordered list of TextLevelDocumentNodes starting in or intersecting this selection.
		/// </summary>
		public IEnumerable<ParagraphNode> Paragraphs
		{
			get
			{
                return null;
			}
		}

		/// <summary>
		/// Returns the paragraph settings for the paragraphs in the selection.
		/// </summary>
		/// <remarks>
		/// If spanning multiple paragraphs with different settings, this will be null
		/// </remarks>
		public ParagraphSettings ParagraphSettings
		{
			get
			{
				return null;
			}
		}

        /// <summary>
        /// Gets the ID of the paragraph style applied to all the paragraphs in the selection.
        /// </summary>
        /// <remarks>
        /// If null is returned then there is no one paragraph style applied 
        /// across the entire selection. This may still be true even when
        /// an editable operation was performed on the selection and the
        /// entire selection has the same paragraph settings which match a
        /// paragraph style in the document because that paragraph style may
        /// be one which was created on the fly and not actually part of the
        /// document.
        /// </remarks>
        /// <seealso cref="ParagraphSettings"/>
        public string ParagraphStyleId
        {
            get
            {
                return null;
            }
            set
            {
                this.RaisePropertyChanged("ParagraphStyleId");
            }
        }

        /// <summary>
        /// Gets or sets the position where the selection starts. If start and end are equal, the selection represents a cursor.
        /// </summary>
		/// <remarks>
		/// <para>Note: when the <see cref="Start"/> is pushed after the <see cref="End"/>, the selection will
		/// be turned inside out.</para>
		/// </remarks>
        public int Start
        {
            get 
			{ 
				return this._start.Offset; 
			}

            set
            {
				VersionedDocumentOffset newStart = new VersionedDocumentOffset(this.Document.CurrentVersion, value);
				
				// Same as the End setter: translate the stored start to the current version before
				// comparing it with newStart.
				this.EnsureStartVersionIsCurrent(false);

				if (this._start != newStart)
				{
					bool raiseStartChanged = newStart.Offset != this._start.Offset;
					this._start = newStart;

					if (raiseStartChanged)
					{
						this.RaisePropertyChanged("Start");
						this.RaisePropertyChanged("Range");
					}

					this.EnsureEndVersionIsCurrent(false);

					// Keeps Start <= End: pushing Start past End drags End along. With Start 10,
					// End 20, setting Start to 25 gives Start 25, End 25.
					if (this._start > this._end)
					{
						bool raiseEndChanged = this._end.Offset != this._start.Offset;
						this._end = this._start;

						if (raiseEndChanged)
							this.RaisePropertyChanged("End");
					}
				}
            }
        }

        /// <summary>
		/// Gets or sets the text in the Range.
        /// </summary>
        public string Text
        {
            get
            {
                return this.Document.GetTextInSpan(this.DocumentSpan, null);
            }
            set			
            {
                // Text set through a selection goes through the Selection so the selection state
                // stays consistent. A standalone range writes straight to the document.
                if (this.Selection != null)
                    this.Selection.SetSelectedText(value, false);
                else
                    this.Document.SetTextInSpan(this.DocumentSpan, value, null);

                // Raised even if the assigned text equals the current text.
                this.RaisePropertyChanged("Text");
            }
        }

        #endregion //Public Properties

        #endregion //Properties

        #region Methods

            #region Internal Methods

        internal void CombineWithRange(Range otherRange)
        {
            // Only overlapping or touching ranges are merged; a disjoint range leaves this one
            // unchanged.
            if (this.Intersects(otherRange) == false)
                return;

            bool endIsModified = false;
            bool startIsModified = false;
            int newStart = this.Start;
            int newEnd = this.End;
            // The result is the union of the two spans. With this at [5,10] and other at [8,15],
            // the result is [5,15].
            if (otherRange.End > this.End)
            {
                newEnd = otherRange.End;
                endIsModified = true;
            }
                
            if (otherRange.Start < this.Start)
            {
                newStart = otherRange.Start;
                startIsModified = true;
            }

            if (startIsModified || endIsModified)
                this.SetRangePrivate(newStart, newEnd);
                
        }

        internal bool Contains(Range otherRange)
        {
            return this.Contains(otherRange.Start, otherRange.End);
        }

        internal bool Contains(DocumentSpan span)
        {
            return this.Contains(span.Start, span.End);
        }

        internal bool Contains(int start, int end)
        {
            // Both ends are inclusive, so an empty span at End is contained.
            return start >= this.Start && end <= this.End;
        }

        internal bool Contains(int offset)
        {
            // A single offset uses a half-open test: End itself is outside, so an empty range
            // contains no offset.
            return offset >= this.Start && offset < this.End;
        }

        internal void EnsureEndVersionIsCurrent(bool raisePropertyChangeNotification)
        {
            RichTextDocumentVersion currentVersion = this.Document.CurrentVersion;

            // Translation is skipped when the offset already belongs to the document's current
            // version object.
            if (object.ReferenceEquals(this._end.Version, currentVersion) == false)
            {
                int oldOffset = this._end.Offset;
                // Positive tracking decides which side an offset moves to when text is inserted
                // exactly at it; start and end both use it.
                this._end = this._end.TranslateTo(currentVersion, OffsetTrackingMode.Positive);

                if (this._end.Offset != oldOffset)
                {
                    if (raisePropertyChangeNotification)
                        this.RaisePropertyChanged("End");
                }
            }
        }

        internal void EnsureStartVersionIsCurrent(bool raisePropertyChangeNotification)
        {
            RichTextDocumentVersion currentVersion = this.Document.CurrentVersion;

            if (object.ReferenceEquals(this._start.Version, currentVersion) == false)
            {
                int oldOffset = this._start.Offset;
                this._start = this._start.TranslateTo(currentVersion, OffsetTrackingMode.Positive);

                if (this._start.Offset != oldOffset)
                {
                    if (raisePropertyChangeNotification)
                        this.RaisePropertyChanged("Start");
                }
            }
        }

        internal void EnsureStartAndEndVersionsAreCurrent(bool raisePropertyChangeNotification)
        {
            this.EnsureStartVersionIsCurrent(raisePropertyChangeNotification);
            this.EnsureEndVersionIsCurrent(raisePropertyChangeNotification);
        }

        internal bool Intersects(Range otherRange)
        {
            return this.Intersects(otherRange.Start, otherRange.End);
        }

        internal bool Intersects(DocumentSpan span)
        {
            return this.Intersects(span.Start, span.End);
        }

        internal bool Intersects(int start, int end)
        {
            // True when either endpoint of the given span lies within [Start, End], inclusive at
            // both ends, so spans that only touch count as intersecting. A span that strictly
            // encloses this range has neither endpoint inside and returns false.
            return start >= this.Start && start <= this.End || (end >= this.Start && end <= this.End);
        }

            #endregion //Internal Methods

            #region Private Methods

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetRangePrivate(int start, int end, bool raisePropertyChangedNotifications = true)
        {
            // Reversed arguments are swapped instead of rejected. SetRange(20, 10) selects
            // [10,20].
            if (end < start)
            {
                int swap = start;
                start = end;
                end = swap;
            }

            // Captured before either end is rewritten, so the Length notification compares against
            // the old span.
            int oldLength = this.Length;
            bool raiseStartChanged = false;
            bool raiseEndChanged = false;
            bool raiseLengthChanged = false;
			    
            // Each end is brought to the current version before the comparison. Otherwise an
            // unchanged offset from an older version would count as a change.
            this.EnsureStartVersionIsCurrent(false);
            VersionedDocumentOffset newStart = new VersionedDocumentOffset(this.Document.CurrentVersion, start);
            if (newStart != this._start)
            {                
                this._start = newStart;
                raiseStartChanged = true;
            }

            this.EnsureEndVersionIsCurrent(false);
            VersionedDocumentOffset newEnd = new VersionedDocumentOffset(this.Document.CurrentVersion, end);
            if (newEnd != this._end)
            {
                this._end = newEnd;
                raiseEndChanged = true;
            }

            if (this.Length != oldLength)
                raiseLengthChanged = true;

            // The constructors pass false: no listener can be attached yet, and the events would
            // be raised on a half-built object.
            if (raisePropertyChangedNotifications)
            {
                if (raiseStartChanged)
                    this.RaisePropertyChanged("Start");

                if (raiseEndChanged)
                    this.RaisePropertyChanged("End");

                if (raiseLengthChanged)
                    this.RaisePropertyChanged("Length");

                // "Range" is raised last, as a summary after the individual property events.
                if (raiseStartChanged || raiseEndChanged || raiseLengthChanged)
                    this.RaisePropertyChanged("Range");

            }
        }
			
            #endregion //Private Methods

            #region Public Methods

            #region CheckSpelling

        /// <summary>
        /// Checks the spelling of the text in the range.
        /// </summary>
        public void CheckSpelling()
        {
        }

            #endregion //CheckSpelling

            #region Clone

        /// <summary>
        /// Returns a clone of this Range.
        /// </summary>
        /// <returns>A cloned copy of this range.</returns>
        public Range Clone()
        {
            // The constructor places the clone at the current offsets. The stored versioned
            // offsets are then copied over so the clone keeps the same versions as this range.
            Range clone = this.Selection != null
                ? new Range(this.Selection, this.Document, this.Start, this.End)
                : new Range(this.Document, this.Start, this.End);
            clone._start = this._start;
            clone._end = this._end;
            return clone;
        }

            #endregion //Clone
			
            #region Collapse

        /// <summary>
        /// Moves the end position to the start position, or the start position to the end position.
        /// </summary>
        /// <param name="collapseDirection">The direction to set the ranage value to </param>
        public void Collapse(SelectionCollapseDirection collapseDirection)
        {
            if (collapseDirection == SelectionCollapseDirection.Start)
            {
                this.SetRange(this.Start, this.Start);
            }
            else
            {
                this.SetRange(this.End, this.End);
            }
        }

            #endregion //Collapse
        
            #region SetRange

        /// <summary>
        /// Expands or contracts the selection to start and end at the specified offsets. Setting the start and end to the same value 
        /// results in the selection becoming an empty insertion point.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void SetRange(int start, int end)
        {
            this.SetRangePrivate(start, end);
        }

            #endregion //SetRange

            #endregion //Public Methods

        #endregion //Methods

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Raised when a property changes on this instance.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion //INotifyPropertyChanged Members
	}
}
