/*
 * Draws one step of a wiring path inside its cell. It is either a top run to VerticalLinePos, a
 * vertical drop there and a bottom run to the right edge, or, when Tag holds a string, a single
 * centred vertical line. The value attached through OnlineValue chooses the colour and a
 * three-pixel width. Over the line it paints an optional peg square, the labels added with
 * AddPageBreakLabel, and corner squares for the interconnection flags. Users cannot move, resize
 * or select the cell.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class GfxConnectionCell : BaseNWLCell, IOnlineValue
    {
        /// <summary>
        /// X offset of the vertical drop from the cell's left edge. At 0 the drop lies on the left
        /// edge, and every page-break label goes on the top run.
        /// </summary>
        int _iVerticalPos;
        bool _bInterconnectionPointStart = false;
        bool _bInterconnectionPointEnd = false;
        bool _bNonMovable = false;
        /// <summary>
        /// PageBreakLabel items, created empty in the constructor and appended by
        /// AddPageBreakLabel. Each one is drawn on every paint, in the order added.
        /// </summary>
        ArrayList _pageBreakLabels = null;
        /// <summary>
        /// Offset of a 3x3 black marker from the cell's top-left corner. Point.Empty (0,0) means no
        /// marker, so a peg exactly at the corner is never shown.
        /// </summary>
        Point      _pPeg = Point.Empty;
        INWLOnlineValue _onlineValue = null;

        public GfxConnectionCell() 
        {
            _pageBreakLabels = new ArrayList();
        }

        /// <summary>
        /// Cell-local rectangle at the origin, while painting uses AbsoluteBounds.
        /// </summary>
        public override Rectangle DisplayRectangle 
        {
            get
            {
                return new Rectangle(0, 0, Width, Height);
            }
        }

        public override Size PreferredSize
        {
            get
            {
                return base.Size;
            }
        }

        public override bool UserCanMove
        {
            get
            {
                return false;
            }
        }

        public override bool UserCanResize
        {
            get
            {
                return false;
            }
        }

        public override bool UserCanSelect
        {
            get
            {
                return false;
            }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer (e);

            Color cColor = Selected ? Color.Blue: ForeColor;
            Color Back   = BackColor;
            bool bOnline = false;

            // A valid bool value makes the line thick. FlowNotReached gives gray. FlowReached and
            // Monitored give black for 0 and blue otherwise. A missing value gives gray.
            if (_onlineValue != null && _onlineValue.Valid && _onlineValue.Type == NWLOnlineValueType.typeBool)
            {
                uint? uiValue = _onlineValue.Value;
                if (uiValue != null)
                {
                    bOnline = true;
                    if (_onlineValue.FlowState != FlowControlState.FlowNotReached)
                    {
                        if (_onlineValue.FlowState == FlowControlState.FlowReached || _onlineValue.FlowState == FlowControlState.Monitored)
                        {
                            if (uiValue == 0)
                                cColor = Color.Black;
                            else
                                cColor = Color.Blue;
                        }
                    }
                    else
                        cColor = Color.Gray;
                }
                else
                {
                    bOnline = false;
                    cColor = Color.Gray;
                }
            }
            if (_onlineValue != null && _onlineValue.WiredOr != null && _onlineValue.WiredOr.Valid && _onlineValue.WiredOr.Type == NWLOnlineValueType.typeBool)
            {
                uint? uiValue = _onlineValue.WiredOr.Value;
                if (uiValue != null)
                {
                    if (uiValue != 0)
                    {
                        bOnline = true;
                        cColor = Color.Blue;
                    }
                }
            }

            // Only when offline and with an opaque back colour. It paints background-coloured
            // lines one pixel above and below each horizontal run and on either side of the drop,
            // the same pixels the outer rows of the three-pixel online line occupy. A zero-width
            // cell skips the horizontal pairs. A white background or zero height skips the
            // vertical pair.
            if (BackColor != Color.Transparent && bOnline == false)
            {
                Pen backpen = PaintObjects.GetPen(BackColor);

                if (Width != 0)
                {
                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + 1, AbsoluteBounds.Top - 1, AbsoluteBounds.Left + _iVerticalPos+1, AbsoluteBounds.Top-1);
                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + _iVerticalPos+1, AbsoluteBounds.Bottom-1, AbsoluteBounds.Right-1, AbsoluteBounds.Bottom-1);

                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + 1, AbsoluteBounds.Top + 1, AbsoluteBounds.Left + _iVerticalPos+1, AbsoluteBounds.Top+1);
                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + _iVerticalPos+1, AbsoluteBounds.Bottom+1, AbsoluteBounds.Right-1, AbsoluteBounds.Bottom+1);
                }
                if (BackColor != Color.White && Height != 0)
                {
                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + _iVerticalPos-1, AbsoluteBounds.Top+1, AbsoluteBounds.Left + _iVerticalPos - 1, AbsoluteBounds.Bottom - 1);
                    e.Graphics.DrawLine(backpen, AbsoluteBounds.Left + _iVerticalPos+1, AbsoluteBounds.Top+1, AbsoluteBounds.Left + _iVerticalPos + 1, AbsoluteBounds.Bottom - 1);
                }  
            }

            Pen pen = PaintObjects.GetPen(cColor);
            // A string Tag draws a plain vertical line through the cell centre instead of the
            // stepped path. Substring(0, 1) needs the string to have at least one character.
            if (Tag is string)
            {
                string stSymbol = ((string)Tag).Substring(0, 1);

                // Width is 3 online, 2 when the tag starts with P, else 1. Lines start at centre
                // minus iSize/2, so 3 covers centre-1 to centre+1 and 2 covers centre-1 and
                // centre.
                int iSize = bOnline ? 3 : stSymbol == "P" ? 2 : 1;
                int iXPos = AbsoluteBounds.Left + (AbsoluteBounds.Width/2);

                for (int iCount = 0; iCount < iSize; iCount++)
                    e.Graphics.DrawLine(pen, iXPos - iSize/2 + iCount, AbsoluteBounds.Top , iXPos - iSize/2 + iCount, AbsoluteBounds.Bottom );
            }
            else if (Size.IsEmpty == false)
            {
                // Offline draws offset 0 only. Online draws offsets -1, 0 and 1, making each run
                // three pixels wide around the thin line's position. An empty Size skips the path
                // altogether.
                int size = bOnline ? 3 : 1;
                int start = 0;
                if (size > 2)
                    start = -1;
                for (int i = start; i < start + size; i++)
                {
                    e.Graphics.DrawLine(pen, AbsoluteBounds.Left, AbsoluteBounds.Top + i, AbsoluteBounds.Left + _iVerticalPos + i, AbsoluteBounds.Top + i);
                    e.Graphics.DrawLine(pen, AbsoluteBounds.Left + _iVerticalPos + i, AbsoluteBounds.Top, AbsoluteBounds.Left + _iVerticalPos + i, AbsoluteBounds.Bottom);
                    e.Graphics.DrawLine(pen, AbsoluteBounds.Left + _iVerticalPos + i, AbsoluteBounds.Bottom + i, AbsoluteBounds.Right, AbsoluteBounds.Bottom + i);
                }
            }

            // The peg is hidden while the line shows online.
            if (_pPeg.IsEmpty == false && bOnline == false)
                e.Graphics.FillRectangle(Brushes.Black, new Rectangle(new Point(AbsoluteBounds.X + _pPeg.X, AbsoluteBounds.Y + _pPeg.Y ), new Size(3, 3)));

            Brush bFontBrush = Brushes.White;
            Brush bBackBrush = Brushes.DarkGray;
            // The font is disposed after the loop. The two brushes are shared system brushes.
            using (Font font = new Font("Arial", 6))
            {
                for (int iCount = 0; iCount < _pageBreakLabels.Count; iCount++)
                {
                    string stLabel = ((PageBreakLabel)_pageBreakLabels[iCount])._stLabel;
                    int iPosition = ((PageBreakLabel)_pageBreakLabels[iCount])._iPosition;

                    int iYPos;
                    // iPosition is an absolute x. A label at or left of the drop goes on the top
                    // run, otherwise on the bottom run. With VerticalLinePos 0 every label uses
                    // the top run.
                    if (VerticalLinePos == 0 || AbsoluteBounds.Left + VerticalLinePos >= iPosition)
                        iYPos = AbsoluteBounds.Top;
                    else
                        iYPos = AbsoluteBounds.Bottom;

                    SizeF sSize = e.Graphics.MeasureString(stLabel, font);
                    int iHeight = (int)sSize.Height;
                    int iWidth = (int)sSize.Width;

                    // Left tag: a dark box the size of the text, ending one text height left of
                    // iPosition and raised 1.5 heights above the run, plus a right-pointing
                    // triangle whose tip is half a height left of iPosition. Example:
                    // iPosition=100 with 20x10 text gives a box at x 70..90 starting at iYPos-15,
                    // and a tip at 95.
                    e.Graphics.FillRectangle(bBackBrush, iPosition - iWidth - iHeight, (int)(iYPos - iHeight * 1.5), iWidth, iHeight);

                    Point[] pArray = new Point[3];
                    pArray[0].X = (int)(iPosition - iHeight);
                    pArray[0].Y = (int)(iYPos - iHeight * 1.5);
                    pArray[1].X = (int)(iPosition - iHeight * 0.5);
                    pArray[1].Y = (int)(iYPos - sSize.Height);
                    pArray[2].X = (int)(iPosition - iHeight);
                    pArray[2].Y = (int)(iYPos - iHeight * 0.5);
                    e.Graphics.FillPolygon(bBackBrush, pArray);

                    Point pPoint = new Point(iPosition - iWidth - iHeight, (int)(iYPos - iHeight * 1.5));
                    e.Graphics.DrawString(stLabel, font, bFontBrush, pPoint);

                    // The right tag mirrors the left one. Its box starts at iPosition + height and
                    // its triangle points left, with the tip at iPosition + height/2 (105 in the
                    // example). The text is repeated.
                    e.Graphics.FillRectangle(bBackBrush, iPosition + iHeight, iYPos - iHeight * 1.5f, iWidth, iHeight);

                    pArray[0].X = (int)(iPosition + iHeight);
                    pArray[0].Y = (int)(iYPos - iHeight * 1.5);
                    pArray[1].X = (int)(iPosition + iHeight * 0.5);
                    pArray[1].Y = (int)(iYPos - sSize.Height);
                    pArray[2].X = (int)(iPosition + iHeight);
                    pArray[2].Y = (int)(iYPos - iHeight * 0.5);
                    e.Graphics.FillPolygon(bBackBrush, pArray);

                    pPoint.X = iPosition + iHeight;
                    pPoint.Y = iYPos - (int)(sSize.Height * 1.5f);
                    e.Graphics.DrawString(stLabel, font, bFontBrush, pPoint);
                }
            }

            // 3x3 squares in the line colour, centred on the top-left corner for start and on the
            // bottom-right corner for end.
            if (_bInterconnectionPointStart || _bInterconnectionPointEnd)
            {
                Brush brush = PaintObjects.GetBrush(cColor);
                if (_bInterconnectionPointEnd)
                    e.Graphics.FillRectangle(brush, AbsoluteBounds.Right - 1, AbsoluteBounds.Bottom - 1, 3, 3);
                if (_bInterconnectionPointStart)
                    e.Graphics.FillRectangle(brush, AbsoluteBounds.Left - 1, AbsoluteBounds.Top -1, 3, 3);
            }
        }

        public int VerticalLinePos
        {
            get
            {
                return _iVerticalPos;
            }
            set
            {
                _iVerticalPos = value;
            }
        }

        public bool InterconnectionPointStart
        {
            get
            {
                return _bInterconnectionPointStart;
            }
            set
            {
                _bInterconnectionPointStart = value;
            }
        }

        public bool InterconnectionPointEnd
        {
            get
            {
                return _bInterconnectionPointEnd;
            }
            set
            {
                _bInterconnectionPointEnd = value;
            }
        }

        /// <summary>
        /// There is no duplicate check, so a label added twice is drawn twice.
        /// </summary>
        public void AddPageBreakLabel(PageBreakLabel pBL)
        {
            _pageBreakLabels.Add(pBL);
        }

        public bool NonMovable
        {
            get
            {
                return _bNonMovable;
            }
            set
            {
                _bNonMovable = value;
            }
        }

        public Point Peg
        {
            get
            {
                return _pPeg;
            }
            set
            {
                _pPeg = value;
            }
        }

        #region IOnlineValue Member

        public INWLOnlineValue OnlineValue
        {
            get
            {
                return _onlineValue;
            }
            set
            {
                _onlineValue = value;
            }
        }

        #endregion
    }
}
