/*
 * Abstract base for editable text cells in the network editor. It raises edit events, lazily
 * builds the StringFormat used for layout, and measures the preferred size from the current text
 * and font. While the cell is painted, DrawMessageIndication looks up compiler messages for the
 * cell's item id in the parent NWLEditor. It picks one severity group and underlines the affected
 * text. IndicateMessages turns each message position into a line and offset through the abstract
 * GetLineByPosition, measures that span character by character and draws either a double line or a
 * zigzag. Subclasses supply BeginEdit and the position-to-line mapping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Controls.Controls;
using System.ComponentModel;
using System.Linq;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    abstract class AbstractNWLTextCell : AbstractNWLBasicCell
    {
        #region Definitionen
        public event CancelEventHandler BeforeEdit;
        public event AfterEditCancelEventHandler AfterEdit;
        #endregion

        #region Konstruktoren / Destruktoren
        protected AbstractNWLTextCell() { }
        protected AbstractNWLTextCell(GfxCellAttributes attributes) : base(attributes) { }
        protected AbstractNWLTextCell(long nItemId) : base(nItemId) { }
        #endregion

        #region Properties
        /// <summary>
        /// Text cells cannot be moved or resized, which overrides the move permission granted by
        /// AbstractNWLBasicCell.
        /// </summary>
        public override bool UserCanResize
        {
            get
            {
                return false;
            }
        }
        public override bool UserCanMove
        {
            get
            {
                return false;
            }
        }
        public virtual bool Editable
        {
            get { return _bEditable; }
            set { _bEditable = value; }
        }
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        protected virtual IList<long> AssociatedPositions
        {
            get { return null; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// The event is raised only when there are subscribers; handlers can set Cancel on the
        /// passed arguments.
        /// </summary>
        protected virtual void OnBeforeEdit(CancelEventArgs e)
        {
            if (BeforeEdit != null)
                BeforeEdit(this, e);
        }
        protected virtual void OnAfterEdit(AfterEditCancelEventArgs e)
        {
            if (AfterEdit != null)
                AfterEdit(this, e);
        }

        /// <summary>
        /// The format is built once, with the alignment that is current at that moment. Setting
        /// Alignment later changes only _alignment and leaves an existing format unchanged.
        /// </summary>
        protected void InitFormat()
        {
            if (_format == null)
            {
                _format = new StringFormat(StringFormat.GenericDefault);
                _format.Alignment = _alignment;
                _format.LineAlignment = StringAlignment.Center;
                _format.Trimming = StringTrimming.EllipsisCharacter;
            }
        }

        public StringAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public IList<NWLSynChunk> Chunks { get; set; }

        #region Fehlerindikation

        /// <summary>
        /// Runs only when the hosting control's parent is an NWLEditor and Tag holds a long item
        /// id. If no message matches that id and the cell is an NWLSTSnippetCell, it falls back to
        /// messages for the positions returned by Common.CellAffectedPositions.
        /// </summary>
        protected void DrawMessageIndication(Graphics g) {
            if (Control.Parent is NWLEditor && Tag is long) {
                IEnumerable<MessageIndication> messages = ((NWLEditor)Control.Parent).MessageIndicationController.GetMessageIndications(p => p.ItemId == (long)Tag);
                if (!messages.Any() && this is NWLSTSnippetCell)
                {
                    IList<long> associatedPositions = Common.CellAffectedPositions(this as NWLSTSnippetCell);

                    if (associatedPositions != null)
                        messages = ((NWLEditor)Control.Parent).MessageIndicationController.GetMessageIndications(p => associatedPositions.Contains(p.ItemId));
                }
                // Only one group is drawn, in this order of priority: precompile errors (Alarm
                // counts as Error), other errors, precompile warnings, then other warnings.
                // Messages with any other severity are never drawn.
                if (messages.Any()) {
                    IEnumerable<MessageIndication> preErrorMessages = messages.Where(p => p.Precompile && (p.Severity == Severity.Error || p.Severity == Severity.Alarm));
                    IEnumerable<MessageIndication> errorMessages = messages.Where(p => !p.Precompile && (p.Severity == Severity.Error || p.Severity == Severity.Alarm));
                    IEnumerable<MessageIndication> preWarningMessages = messages.Where(p => p.Precompile && p.Severity == Severity.Warning);
                    IEnumerable<MessageIndication> warningMessages = messages.Where(p => !p.Precompile && p.Severity == Severity.Warning);
                    if (preErrorMessages.Any())
                    {
                        this.IndicateMessages(preErrorMessages, g, true, true);
                    }
                    else if (errorMessages.Any())
                    {
                        this.IndicateMessages(errorMessages, g, false, true);
                    }
                    else if (preWarningMessages.Any())
                    {
                        this.IndicateMessages(preWarningMessages, g, true, false);
                    }
                    else if (warningMessages.Any())
                    {
                        this.IndicateMessages(warningMessages, g, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Precompile messages get a zigzag and all others a double line; errors are red and
        /// warnings are blue. The four branches below cover every combination of the two flags.
        /// </summary>
        private void IndicateMessages(IEnumerable<MessageIndication> messages, Graphics g, bool bPrecompile, bool bError)
        {
            if (messages.Any())
            {
                foreach (MessageIndication cm in messages)
                {
                    int nLine, nOffset;
                    this.GetLineByPosition(cm.Message.Position, out nLine, out nOffset);

                    // A message length of 0 means the whole cell text is marked.
                    Rectangle rect = this.GetMeasuredDisplayStringRect(g, nLine, cm.Message.PositionOffset, cm.Message.Length == 0 ?
                        this.Text.Length : cm.Message.Length);
                    // The X shift is 3 pixels per line-start offset, minus the message offset. For
                    // example, nOffset 2 and PositionOffset 5 move the rectangle 1 pixel to the
                    // right.
                    if (nOffset >= 0)
                        rect.X += (3 * nOffset) - cm.Message.PositionOffset;

                    if (!rect.IsEmpty)
                    {
                        if (bPrecompile && bError)
                            this.DrawWavyMessageIndication(g, Pens.Red, rect);
                        else if (!bPrecompile && bError)
                            this.DrawLineMessageIndication(g, Pens.Red, rect);
                        else if (bPrecompile && !bError)
                            this.DrawWavyMessageIndication(g, Pens.Blue, rect);
                        else if (!bPrecompile && !bError)
                            this.DrawLineMessageIndication(g, Pens.Blue, rect);
                    }
                }
            }
        }
        /// <summary>
        /// Draws a double underline, 2 pixels apart, with the lower line on the rectangle's bottom
        /// edge.
        /// </summary>
        private void DrawLineMessageIndication(Graphics g, Pen pen, Rectangle rect)
        {
            g.DrawLine(pen, rect.Left, rect.Bottom - 2, rect.Right, rect.Bottom - 2);
            g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
        }
        /// <summary>
        /// Draws a zigzag with a 4-pixel period that moves 1 pixel above and below Bottom - 2. The
        /// last tooth can reach up to 3 pixels past Right.
        /// </summary>
        private void DrawWavyMessageIndication(Graphics g, Pen pen, Rectangle rect)
        {
            int y = rect.Bottom - 2;
            for (int x = rect.Left; x < rect.Right; x += 4)
            {
                g.DrawLine(pen, x, y, x + 1, y - 1);
                g.DrawLine(pen, x + 1, y - 1, x + 3, y + 1);
            }
        }

        /// <summary>
        /// Returns the on-screen rectangle of the nLength characters that start at nOffset on line
        /// nLine, measured within the cell's absolute bounds. It returns Rectangle.Empty when nLine
        /// is -1 or beyond the last line.
        /// </summary>
        private Rectangle GetMeasuredDisplayStringRect(Graphics g, int nLine, short nOffset, int nLength)
        {
            Rectangle result = Rectangle.Empty;

            if (_format == null)
                InitFormat();

            // Measurement uses a copy with near alignment, so character positions count from the
            // left edge whatever alignment the cell draws with. The shared _format is not changed.
            StringFormat formats = _format.Clone() as StringFormat;
            formats.Alignment = StringAlignment.Near;

            string[] lines = Regex.Split(this.Text, "\n");
            int iLineHeight = -1;
            Rectangle origRect = this.AbsoluteBounds;
            int nTopOffset = -1;
            if (lines != null && lines.Length != 0 && nLine > -1)
            {
                if (nLine >= lines.Length) return Rectangle.Empty;
                string line = lines[nLine];

                // When the span runs past the end of the line, the whole line is marked instead.
                if (nOffset + nLength > line.Length)
                {
                    return GetBoundingRect(line, formats, g);
                }
                string sString1 = line.Substring(0, nOffset);
                string sString2 = line.Substring(nOffset, nLength);

                // A span that is just "?" on a non-snippet cell is widened to the whole cell text.
                if (sString2.Equals("?", StringComparison.InvariantCultureIgnoreCase) && !(this is NWLSTSnippetCell))
                    sString2 = this.Text;

                if (nOffset == 0)
                {
                    result = GetBoundingRect(sString2, formats, g);
                    if (result.IsEmpty)
                        result = this.AbsoluteBounds;

                    if (iLineHeight < 0)
                    {
                        iLineHeight = result.Height;
                    }

                    if (this is NWLSTSnippetCell)
                    {
                        if (nTopOffset < 0)
                        {
                            nTopOffset = result.Y - origRect.Y;
                            result.Y -= nTopOffset - 2;
                        }

                        if (nLine > 0)
                            result.Y += nLine * iLineHeight - 2;
                    }
                }
                else
                {
                    Rectangle rect1 = GetBoundingRect(sString1, formats, g);
                    result = GetBoundingRect(sString2, formats, g);
                    if (result.IsEmpty)
                        result = this.AbsoluteBounds;
                    if (iLineHeight < 0)
                    {
                        iLineHeight = result.Height;
                    }

                    if (this is NWLSTSnippetCell)
                    {
                        if (nTopOffset < 0)
                        {
                            nTopOffset = result.Y - origRect.Y;
                            result.Y -= nTopOffset - 2;
                        }

                        if (nLine > 0)
                            result.Y += nLine * iLineHeight - 2;
                    }

                    // The span starts after the measured prefix plus one average prefix character.
                    // For example, a 4-character prefix that is 40 pixels wide moves X by 40 + 10
                    // = 50. The prefix is never empty here because nOffset is greater than 0.
                    result.X += rect1.Width + rect1.Width / sString1.Length;
                }
            }
            return result;
        }
        /// <summary>
        /// Measures each character on its own and returns the first character's rectangle widened
        /// by the widths of all the others. An empty string returns Rectangle.Empty.
        /// </summary>
        private Rectangle GetBoundingRect(string stText, StringFormat formats, Graphics g)
        {
            Rectangle result = Rectangle.Empty;
            IEnumerable<string> strings;
            int nLineCount = 0;
            int nLineWidth = 0;
            // GDI+ accepts at most 32 measurable character ranges per call, so the text is
            // measured in chunks of up to 32. Each chunk is laid out from the start of the bounds,
            // so only the widths are added up.
            strings = ChunkUpTo(stText, 32);
            foreach (string s in strings)
            {
                List<CharacterRange> ranges = new List<CharacterRange>();
                for (int i = 0; i < s.Length; i++)
                {
                    ranges.Add(new CharacterRange(i, 1));
                }
                formats.SetMeasurableCharacterRanges(ranges.ToArray());
                foreach (Region region in g.MeasureCharacterRanges(s, this.Font, this.AbsoluteBounds, formats))
                {
                    Rectangle rect = Rectangle.Round(region.GetBounds(g));
                    if (result.IsEmpty)
                        result = rect;
                    else
                    {
                        result.Width += rect.Width;
                        nLineWidth = rect.Width;
                    }
                }
                nLineCount++;
            }
            // Text longer than 96 characters (more than three chunks) gets three more widths of
            // its last measured character.
            if (nLineCount > 3)
                result.Width += 3 * nLineWidth; // Tabbreite hinzuaddieren
            return result;
        }
        /// <summary>
        /// Yields consecutive slices lazily, so 70 characters give slices of 32, 32 and 6; an empty
        /// string yields nothing.
        /// </summary>
        private IEnumerable<string> ChunkUpTo(string str, int maxChunkSize)
        {
            for (int i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }
        #endregion

        /// <summary>
        /// With nWidth 0 or more, the text is wrapped at that width; with the default of -1, it is
        /// measured without a width limit. The measured width is truncated to whole pixels and
        /// padded by 5.
        /// </summary>
        public Size GetPreferredSize(Graphics measurementGraphics, int nWidth = -1)
        {
            if (measurementGraphics == null)
                throw new ArgumentNullException("measurementGraphics");
            SizeF size = Size.Empty;
            if (nWidth >= 0)
            {
                size = measurementGraphics.MeasureString(this.Text, this.Font, nWidth);
            }
            else
            {
                size = measurementGraphics.MeasureString(this.Text, this.Font);
            }
            Size s = size.ToSize();
            s.Width += 5;
            return s;
        }
        #endregion
        #region members
        protected StringFormat _format;
        bool _bEditable = true;
        protected bool _bIgnoreStringFormat;

        protected StringAlignment _alignment = StringAlignment.Center;

        public abstract bool BeginEdit();
        /// <summary>
        /// Maps a message position to a zero-based line index and an offset within that line. A
        /// negative offset tells IndicateMessages to skip the X shift.
        /// </summary>
        public abstract void GetLineByPosition(long nPosition, out int nLine, out int nLineStartOffset);
        #endregion
    }


}
