/*
 * Draws a connection line that cannot be moved, resized or selected, bent into a backwards loop.
 * The line runs right along the top, drops to a middle level, runs back left, drops again and
 * leaves to the right at the bottom. SetSize supplies every offset relative to the cell's top-left
 * corner. All offsets start at zero, so without SetSize every point collapses onto that corner. At
 * paint time the attached online value chooses colour and pen thickness, and an optional arrowhead
 * marks the middle run.
 */
using System;
using PELTELOR.ElreVia.NWLObject;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class GfxBendedConnectionCell : BaseNWLCell, IOnlineValue
    {
        /// <summary>
        /// Pixel offsets from AbsoluteBounds' top-left corner, all set together by SetSize. _yLevel
        /// is the depth of the middle run and _yHeight the depth of the bottom run. _xWidth is the
        /// x of the right-hand drop, _xHead the length of the entry run ending there, and _xTail
        /// the length of the exit run.
        /// </summary>
        int _yLevel;
        int _xWidth;
        int _yHeight;
        int _xHead;
        int _xTail;
        INWLOnlineValue _onlineValue;
        bool _bArrow;

        /// <summary>
        /// An empty display rectangle plus the three refusals below leave users nothing to move,
        /// resize or select.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                return Rectangle.Empty;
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

        /// <summary>
        /// Only stores the values and triggers no repaint. Nothing is range-checked, so large or
        /// negative offsets place points outside AbsoluteBounds.
        /// </summary>
        public void SetSize(int xWidth, int xHead, int xTail, int yHeight, int yLevel)
        {
            _xWidth = xWidth;
            _xHead = xHead;
            _xTail = xTail;
            _yHeight = yHeight;
            _yLevel = yLevel;
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            Color cColor = Selected ? Color.Blue : ForeColor;
            Color Back = BackColor;
            bool bOnline = false;

            // A valid bool value switches to the thick pen. FlowNotReached gives gray. FlowReached
            // and Monitored give black for 0 and blue otherwise. Any other flow state keeps
            // the selection or fore colour. A missing value gives gray with the thin pen.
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
            // Runs after the cell's own value, so a valid non-zero wired-OR bool overrides any
            // colour above with blue and the thick pen. Zero or null keeps the earlier result.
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

            Pen pen = PaintObjects.GetPen(cColor);
            if (bOnline)
            {
                pen = PaintObjects.GetThickPen(cColor);
                // Miter join gives the bends of the thick polyline pointed outer corners.
                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
            }
            Brush brush = PaintObjects.GetBrush(cColor);

            // Each bend point is listed twice, adding zero-length segments. Example: Left=0,
            // Top=0, xWidth=40, xHead=10, yLevel=20, yHeight=30, xTail=15 gives (30,0) to (40,0),
            // down to (40,20), left to (0,20), down to (0,30), right to (15,30).
            Point[] pArray = new Point[10];

            pArray[0] = new Point(AbsoluteBounds.Left + _xWidth - _xHead, AbsoluteBounds.Top);
            pArray[1] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top);
            pArray[2] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top);
            pArray[3] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top + _yLevel);
            pArray[4] = new Point(AbsoluteBounds.Left + _xWidth, AbsoluteBounds.Top + _yLevel);
            pArray[5] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yLevel);
            pArray[6] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yLevel);
            pArray[7] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yHeight);
            pArray[8] = new Point(AbsoluteBounds.Left, AbsoluteBounds.Top + _yHeight);
            pArray[9] = new Point(AbsoluteBounds.Left + _xTail, AbsoluteBounds.Top + _yHeight);

            e.Graphics.DrawLines(pen, pArray);
            // The arrowhead always uses the thin pen. Its tip sits at xWidth/2 - 2 on the middle
            // run, with its 8-pixel base 4 to the right, so it points left. With xWidth=40 and
            // yLevel=20 the points are (18,20), (22,16), (22,24).
            if (_bArrow)
            {
                Point[] pArrow = new Point[3];
                pen = PaintObjects.GetPen(cColor);

                pArrow[0].X = AbsoluteBounds.Left + _xWidth / 2 - 2;
                pArrow[0].Y = AbsoluteBounds.Top + _yLevel;
                pArrow[1].X = pArrow[0].X + 4;
                pArrow[1].Y = pArrow[0].Y - 4;
                pArrow[2].X = pArrow[1].X;
                pArrow[2].Y = pArrow[0].Y + 4;

                e.Graphics.FillPolygon(brush, pArrow);
                e.Graphics.DrawPolygon(pen, pArrow);
            }
        }

        public bool Arrow
        {
            get
            {
                return _bArrow;
            }
            set
            {
                _bArrow = value;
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
