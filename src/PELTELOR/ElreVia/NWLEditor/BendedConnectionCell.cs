/*
 * Two non-interactive wire cells are drawn here. NWLBendedConnectionCell draws a stepped polyline
 * whose geometry comes from SetSize, with an optional arrowhead. NWLConnectionCell draws a
 * horizontal–vertical–horizontal wire bent at VerticalLinePos, and can add a peg, page-break label
 * tags and interconnection dots. Both choose wire colour and thickness on each paint from an
 * optional online value: a bool online value picks gray, black or blue and a thick pen, and an
 * active WiredOr value forces blue. Callers set geometry, flags and Online before painting,
 * because OnPaintCellLayer only reads them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.GfxDocument;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ToolBox;


namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Cell in a Network for drawing  a Branch-start
    /// </summary>
    internal class NWLBendedConnectionCell : AbstractNWLCell, IHasOnlineValue
    {
        /// <summary>
        /// Geometry set by SetSize, in pixels relative to the cell's top-left corner: _yLevel is
        /// the y of the middle horizontal leg, _xWidth the x of the right vertical leg, and
        /// _yHeight the y of the bottom leg.
        /// </summary>
        int _yLevel;
        int _xWidth;
        int _yHeight;
        /// <summary>
        /// _xHead is how far left of _xWidth the top leg starts; _xTail is how far right of the
        /// left edge the bottom leg ends.
        /// </summary>
        int _xHead;
        int _xTail;
        /// <summary>
        /// When null, the wire is drawn in ForeColor, or blue while selected, with the normal pen.
        /// </summary>
        INWLOnlineValue _online;
        bool _bArrow;

        /// <summary>
        /// Sets a new unique id
        /// </summary>
        public NWLBendedConnectionCell()
            : base()
        {
        }

        /// <summary>
        /// Sets the itemId given by the parameter
        /// </summary>
        /// <param name="lItemId"></param>
        public NWLBendedConnectionCell(long lItemId)
            : base(lItemId)
        {
        }

        /// <summary>
        /// Returns a emty Rectangle (not in use)
        /// </summary>
        /// <returns>Rectangle displayed to user</returns>
        public override Rectangle DisplayRectangle
        {
            get
            {
                // An empty rectangle means the cell offers no content area; only its wire is
                // painted.
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Returns the preferred size of the cell
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                // The cell reports its current Size, so layout never grows or shrinks it from
                // content; the owner sets Size together with SetSize.
                return Size;
            }
        }

        /// <summary>
        /// Returns always false
        /// </summary>
        public override bool UserCanMove
        {
            get { return false; }
        }

        /// <summary>
        /// Returns always false
        /// </summary>
        public override bool UserCanResize
        {
            get { return false; }
        }

        /// <summary>
        /// Returns always false
        /// </summary>
        public override bool UserCanSelect
        {
            get { return false; }
        }

        /// <summary>
        /// Set th cell size
        /// </summary>
        /// <param name="xWidth">horizontal extent</param>
        /// <param name="xHead">horizontal space to connection point</param>
        /// <param name="xTail">horizntal space at right</param>
        /// <param name="yHeight">vertical extent</param>
        /// <param name="yLevel">vertical position of bended line</param>
        public void SetSize(int xWidth, int xHead, int xTail, int yHeight, int yLevel)
        {
            // Values are only stored, with no validation and no repaint; the next OnPaintCellLayer
            // uses them.
            _xWidth = xWidth;
            _xHead = xHead;
            _xTail = xTail;
            _yHeight = yHeight;
            _yLevel = yLevel;
        }

        /// <summary>
        /// Paint the Branch
        /// </summary>
        /// <param name="e"> The PaintEventsArgs</param>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // Base colour; the online checks below may replace it.
            Color fore = Selected ? Color.Blue : ForeColor;
            // change color for online mode
            bool bOnline = false;
            // Only a valid bool online value changes the look. With a non-null value the wire
            // becomes thick: gray if flow was not reached, black for 0 and blue for any other
            // value when monitored or reached, and unchanged for other flow states. A null value
            // gives gray with the normal pen.
            if (_online != null && _online.Valid == true && _online.Type == NWLOnlineValueType.typeBool)
            {
                uint? value = _online.Value;
                if (value != null)
                {
                    bOnline = true;
                    if (_online.FlowState == FlowControlState.FlowNotReached)
                        fore = Color.Gray;
                    else if (_online.FlowState == FlowControlState.Monitored ||
                        _online.FlowState == FlowControlState.FlowReached)
                    {
                        switch (value)
                        {
                            case 0:
                                fore = Color.Black;
                                break;
                            default:
                                fore = Color.Blue;
                                break;
                        }
                    }
                }
                else
                {
                    bOnline = false;
                    fore = Color.Gray;
                }
            }
            // Runs after the main online check, so a non-zero WiredOr value overrides any colour
            // above, even gray, and forces the thick pen. A zero or null WiredOr value changes
            // nothing.
            if (_online != null && _online.WiredOr != null && _online.WiredOr.Valid == true && _online.WiredOr.Type == NWLOnlineValueType.typeBool)
            {
                uint? value = _online.WiredOr.Value;
                if (value != null)
                {
                    switch (value)
                    {
                        case 0:
                            break;
                        default:
                            // Wire or can turn it blue!
                            bOnline = true;
                            fore = Color.Blue;
                            break;
                    }
                }
            }

            Pen rPenFore = PaintObjects.GetPen(fore);
            if (bOnline)
            {
                rPenFore = PaintObjects.GetThickPen(fore);
                // A miter join makes the thick pen's corners meet squarely where the polyline
                // turns.
                rPenFore.LineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
            }
            Brush rBrushFore = PaintObjects.GetBrush(fore);

            // draw line with 5 sections 
            Point[] point = new Point[10];
            // Each corner appears twice, which only adds zero-length segments. Path for Width=20,
            // Head=8, Tail=6, Level=10, Height=24, relative to the cell:
            // (12,0)→(20,0)→(20,10)→(0,10)→(0,24)→(6,24).
            point[0] = new Point(AbsoluteBounds.Left + _xWidth - _xHead, AbsoluteBounds.Top);
            point[1] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top);
            point[2] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top);
            point[3] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top + _yLevel);
            point[4] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top + _yLevel);
            point[5] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yLevel);
            point[6] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yLevel);
            point[7] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yHeight);
            point[8] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yHeight);
            point[9] = new Point(AbsoluteBounds.Left + _xTail, AbsoluteBounds.Top + _yHeight);

            e.Graphics.DrawLines(rPenFore, point);

            // draw the arrow
            if (_bArrow)
            {
                // The triangle points left, with its tip on the middle leg at half the width minus
                // 2 and its base 4 px to the right, spanning ±4 px vertically. For Width=20 the
                // tip is at x=8 and the base at x=12. It is filled and outlined in the wire
                // colour.
                Point[] arrow = new Point[3];
                Pen rPenBlack = PaintObjects.GetPen(fore);
                arrow[0].X = AbsoluteBounds.Left + _xWidth / 2 - 2;
                arrow[0].Y = AbsoluteBounds.Top + _yLevel;
                arrow[1].X = arrow[0].X + 4;
                arrow[1].Y = arrow[0].Y - 4;
                arrow[2].X = arrow[1].X;
                arrow[2].Y = arrow[0].Y + 4;

                e.Graphics.FillPolygon(rBrushFore, arrow);
                e.Graphics.DrawPolygon(rPenBlack, arrow);
            }
        }
        /// <summary>
        /// Indicates wether the arrow should be painted (true)
        /// </summary>
        public bool Arrow
        {
            // Read only while painting, so a change shows at the next repaint.
            get { return _bArrow; }
            set { _bArrow = value; }
        }

        #region IHasOnlineValue Member

        /// <summary>
        /// Read on every paint; assigning null returns the wire to its offline colours.
        /// </summary>
        public INWLOnlineValue Online
        {
            get
            {
                return _online;
            }
            set
            {
                _online = value;
            }
        }

     
        #endregion

    }

    /// <summary>
    /// Cell in a Network for drawing  a Branch-start
    /// </summary>
    internal class NWLConnectionCell : AbstractNWLCell, IHasOnlineValue
    {
        /// <summary>
        /// Distance in pixels between the stacked legs of a wrapped cluster's input connections.
        /// </summary>
        internal const int LEG_LENGTH = 8;

        /// <summary>
        /// X offset from the cell's left edge where the vertical leg runs. It also decides which
        /// leg a page-break label sits on.
        /// </summary>
        int _iVerticalPos;
        /// <summary>
        /// When set, a 3×3 dot in the wire colour marks the top-left corner (start) or the
        /// bottom-right corner (end).
        /// </summary>
        bool _bInterconnectionPointStart;
        bool _bInterconnectionPointEnd;
        bool _bNonMovable;
        /// <summary>
        /// Point.Empty means no peg, so a peg exactly at offset (0,0) cannot be shown.
        /// </summary>
        System.Drawing.Point _pPeg = Point.Empty;
        INWLOnlineValue _online;
        /// <summary>
        /// Labels are only appended here and are drawn on every paint.
        /// </summary>
        LList<PageBreakLabel> _pageBreakLabels = new LList<PageBreakLabel>();

        /// <summary>
        /// Sets the given unique id  
        /// </summary>
        /// <param name="nItemId"></param>
        public NWLConnectionCell(long nItemId)
            : base(nItemId)
        {
        }

        /// <summary>
        /// Sets a new unique id  
        /// </summary>
        public NWLConnectionCell()
            : base()
        {
        }

        /// <summary>
        /// Get the rectangle for displaying the cell
        /// </summary>		
        public override Rectangle DisplayRectangle
        {
            // The whole cell in local coordinates.
            get { return new Rectangle(0, 0, Width, Height); }
        }

        /// <summary>
        /// Returns the preferred size of the cell
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                return Size;
            }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public override bool UserCanMove
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public override bool UserCanResize
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public override bool UserCanSelect
        {
            get { return false; }
        }

        /// <summary>
        /// Paint the connection
        /// </summary>
        /// <param name="e"> The PaintEventArgs</param>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            Color fore = Selected ? Color.Blue : ForeColor;
            // The background colour is used only for the halo lines drawn around the wire when
            // offline.
            Color b = BackColor;

            // change color for online mode
            bool bOnline = false;
            // Same colour rules as the bended cell. A valid bool value makes the wire thick: gray
            // if flow was not reached, black for 0 and blue otherwise. A null value gives gray
            // with the normal pen.
            if (_online != null && _online.Valid && _online.Type == NWLOnlineValueType.typeBool)
            {
                uint? value = _online.Value;
                if (value != null)
                {
                    bOnline = true;
                    if (_online.FlowState == FlowControlState.FlowNotReached)
                        fore = Color.Gray;
                    else if (_online.FlowState == FlowControlState.Monitored ||
                        _online.FlowState == FlowControlState.FlowReached)
                    {
                        switch (value)
                        {
                            case 0:
                                fore = Color.Black;
                                break;
                            default:
                                fore = Color.Blue;
                                break;
                        }
                    }
                }
                else
                {
                    bOnline = false;
                    fore = Color.Gray;
                }
            }
            // Applied last, so a non-zero WiredOr value turns the wire blue and thick whatever the
            // result above.
            if (_online != null && _online.WiredOr != null && _online.WiredOr.Valid == true && _online.WiredOr.Type == NWLOnlineValueType.typeBool)
            {
                uint? value = _online.WiredOr.Value;
                if (value != null)
                {
                    switch (value)
                    {
                        case 0:
                            break;
                        default:
                            // Wire or can turn it blue!
                            bOnline = true;
                            fore = Color.Blue;
                            break;
                    }
                }
            }

            // Offline and with a visible background, background-coloured lines are drawn 1 px
            // above and below the top leg (left of the bend) and the bottom leg (right of the
            // bend). Lines beside the vertical leg are also drawn unless the background is white.
            // A zero Width or Height skips the matching pair.
            if (b != Color.Transparent && !bOnline)
            {
                Pen p = PaintObjects.GetPen(b);
                if (Width != 0)
                {
                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + 1, AbsoluteBounds.Top - 1, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Top - 1);
                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Bottom - 1, AbsoluteBounds.Right - 1, AbsoluteBounds.Bottom - 1);

                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + 1, AbsoluteBounds.Top + 1, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Top + 1);
                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Bottom + 1, AbsoluteBounds.Right - 1, AbsoluteBounds.Bottom + 1);
                }
                if (b != Color.White && Height != 0)
                {
                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + _iVerticalPos - 1, AbsoluteBounds.Top + 1, AbsoluteBounds.Left + _iVerticalPos - 1, AbsoluteBounds.Bottom - 1);
                    e.Graphics.DrawLine(p, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Top + 1, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Bottom - 1);
                }
            }

            Pen pen = PaintObjects.GetPen(fore);
            if (bOnline)
                pen = PaintObjects.GetThickPen(fore);
            
            // A string Tag replaces the bent wire with one centred vertical line. Its width is 3
            // when online, 2 when the tag starts with "P", otherwise 1. The line shifts left by
            // n/2 using integer division: 1 px for widths 3 and 2, none for width 1.
            if (Tag is string)
            {
                string stag = ((string)Tag).Substring(0, 1);
                int n = bOnline ? 3 : stag == "P" ? 2 : 1;
                int x = AbsoluteBounds.Left + AbsoluteBounds.Width / 2;
                e.Graphics.DrawLine(pen, x - n / 2, AbsoluteBounds.Top, x - n/2, AbsoluteBounds.Bottom);
            }
            else
                if (!Size.IsEmpty)
            {
                // When online, the 3 px pen's vertical leg is moved 1 px left, keeping it centred
                // near the bend.
                int nWidth = (bOnline) ? 3 : 1;
                int nOffset = 0;
                if (nWidth > 2)
                    nOffset = -1;
                e.Graphics.DrawLine(pen, AbsoluteBounds.Left, AbsoluteBounds.Top, AbsoluteBounds.Left + _iVerticalPos + nOffset, AbsoluteBounds.Top);
                e.Graphics.DrawLine(pen, AbsoluteBounds.Left + _iVerticalPos + nOffset, AbsoluteBounds.Top, AbsoluteBounds.Left + _iVerticalPos + nOffset, AbsoluteBounds.Bottom);
                e.Graphics.DrawLine(pen, AbsoluteBounds.Left + _iVerticalPos + nOffset, AbsoluteBounds.Bottom, AbsoluteBounds.Right, AbsoluteBounds.Bottom);
            }

            // The peg is a 3×3 black square at the peg offset and is drawn only offline.
            if(!_pPeg.IsEmpty)
            {
                if(!bOnline) 
                    e.Graphics.FillRectangle(Brushes.Black, new Rectangle(new Point(AbsoluteBounds.X+_pPeg.X, AbsoluteBounds.Y+_pPeg.Y), new Size(3,3)));
            }

            Brush brushWhite = Brushes.White;
            Brush brushDarkgray = Brushes.DarkGray;
            // The font is created on each paint and disposed by the using block; label measuring
            // depends on it.
            using (Font font = new Font("Arial", 6))
            {
                for (int i = 0; i < _pageBreakLabels.Count; i++)
                {
                    string stLabel = _pageBreakLabels[i]._stLabel;
                    int nPos = _pageBreakLabels[i]._iPosition;
                    int nHight;
                    // The label sits on the top leg when there is no bend or the bend lies at or
                    // right of the label's absolute x. Otherwise it sits on the bottom leg, which
                    // is the leg actually under that x.
                    if (VerticalLinePos == 0 ||
                        AbsoluteBounds.Left + VerticalLinePos >= nPos)
                    {
                        nHight = AbsoluteBounds.Top;
                    }
                    else
                    {
                        nHight = AbsoluteBounds.Bottom;
                    }
                    SizeF fSize = e.Graphics.MeasureString(stLabel, font);
                    int nFontHieght = (int)(fSize.Height);
                    int nWi = (int)(fSize.Width);
                    // Two tags flank nPos, each with a gray box and a gray triangle pointing at
                    // nPos. Example: font height 10, text width 30, nPos 100, line y 50. The left
                    // box spans x 60–90, y 35–45, with triangle (90,35),(95,40),(90,45). The right
                    // box spans x 110–140, with triangle (110,35),(105,40),(110,45).
                    e.Graphics.FillRectangle(brushDarkgray,
                        (nPos - nWi) - nFontHieght, (int)(nHight - nFontHieght * 1.5), nWi, nFontHieght);

                    Point[] pt = new Point[3];
                    pt[0].X = nPos - nFontHieght;
                    pt[0].Y = (int)(nHight - (nFontHieght * 1.5));
                    pt[1].X = (int)(nPos - (nFontHieght * 0.5));
                    pt[1].Y = (int)(nHight - fSize.Height);
                    pt[2].X = nPos - nFontHieght;
                    pt[2].Y = (int)(nHight - (nFontHieght * 0.5));

                    e.Graphics.FillPolygon(brushDarkgray, pt);

                    Point pText = new Point((nPos - nWi) - nFontHieght, (int)(nHight - (nFontHieght * 1.5)));
                    e.Graphics.DrawString(stLabel, font, brushWhite, pText);

                    e.Graphics.FillRectangle(brushDarkgray, (nPos + nFontHieght), (nHight - nFontHieght * 1.5f), nWi, nFontHieght);

                    pt[0].X = nPos + nFontHieght;
                    pt[0].Y = (int)(nHight - (nFontHieght * 1.5));
                    pt[1].X = (int)(nPos + (nFontHieght * 0.5));
                    pt[1].Y = (int)(nHight - fSize.Height);
                    pt[2].X = nPos + nFontHieght;
                    pt[2].Y = (int)(nHight - (nFontHieght * 0.5));

                    e.Graphics.FillPolygon(brushDarkgray, pt);

                    pText.X = nPos + nFontHieght;
                    // For the right tag the y is computed from the float height before truncation.
                    // The left tag truncates the font height first, so the two texts can differ by
                    // a pixel.
                    pText.Y = nHight - (int)(fSize.Height * 1.5f);
                    e.Graphics.DrawString(stLabel, font, brushWhite, pText);
                }
                if (_bInterconnectionPointStart ||
                    _bInterconnectionPointEnd)
                {
                    // The dots use the final wire colour, so they follow the online colouring.
                    Brush r = PaintObjects.GetBrush(fore);
                    if (_bInterconnectionPointEnd)
                        e.Graphics.FillRectangle(r, AbsoluteBounds.Right - 1, AbsoluteBounds.Bottom - 1, 3, 3);
                    if (_bInterconnectionPointStart)
                        e.Graphics.FillRectangle(r, AbsoluteBounds.Left - 1, AbsoluteBounds.Top - 1, 3, 3);
                }
            }
        }

        /// <summary>
        /// Vertical Position of the line in the frame
        /// </summary>
        /// <remarks>
        /// Needed for the home connections with boxes between supply and backfeed (connection to power rail) in ladder
        /// </remarks>
        public int VerticalLinePos
        {
            // Set by the layout owner; it drives both the bend and the choice of leg for
            // page-break labels.
            get { return _iVerticalPos; }
            set { _iVerticalPos = value; }
        }

        /// <summary>
        /// Indicates wether a cell has an interconnection point at the beginning of the connection 
        /// </summary>
        public bool InterconnectionPointStart
        {
            get { return _bInterconnectionPointStart; }
            set { _bInterconnectionPointStart = value; }
        }

        /// <summary>
        /// Indicates wether a cell has an interconnection point at the end of the connection 
        /// </summary>
        public bool InterconnectionPointEnd
        {
            get { return _bInterconnectionPointEnd; }
            set { _bInterconnectionPointEnd = value; }
        }

        /// <summary>
        /// Labels are appended with no duplicate check. Nothing in this class removes them, so each
        /// added label is drawn on every later paint.
        /// </summary>
        public void AddPageBreakLabel(PageBreakLabel pBL)
        {
            _pageBreakLabels.Add(pBL);
        }

        public bool NonMovable
        {
            get { return _bNonMovable; }
            set { _bNonMovable = value; }
        }

        /// <summary>
        /// An offset from the cell's top-left corner. Setting Point.Empty hides the peg.
        /// </summary>
        public Point Peg
        {
            get { return _pPeg; }
            set { _pPeg = value; }
        }
        
        #region IHasOnlineValue Member

        /// <summary>
        /// Read on every paint; null means offline colours.
        /// </summary>
        public INWLOnlineValue Online
        {
            get
            {
                return _online;
            }
            set
            {
                _online = value;
            }
        }

       #endregion
    }
}
