/*
 * Draws a vertical line of a network that can be selected, focused and hovered, and that serves as
 * a drop target while something is dragged over the network. Painting takes the colour from the
 * attached online value, adds focus or hover highlighting, then draws the line. When the top-level
 * GfxNetworkCell holds a drop object, it also draws the drop marker. GetDropPosition, AcceptDropAt
 * and Contains together decide where a dragged object may land. The target is a three-pixel strip
 * at the cell's left edge, accepted only for certain object kinds and only when the Tag's position
 * type matches the side.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Implements a graphics object that represents a selectable vertical line.
    /// </summary>
    public class GfxNWLSelectableLine : BaseNWLCell, IOnlineValue, INWLDropCell
    {
        /// <summary>
        /// Insertion flags set by the owner. _bAllowInsertBranches alone decides whether a dragged
        /// Branch item is accepted on either side.
        /// </summary>
        bool _bAllowInsertAssignments = false;
        bool _bAllowInsertBoxes = false;
        bool _bAllowInsertBranches = false;
        INWLOnlineValue _onlineValue = null;
        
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
                // DisplayRectangle sits at (0,0), so it is empty only when Width and Height are
                // both zero. Any line with a size can be selected.
                if (DisplayRectangle.IsEmpty)
                    return false;

                return true;
            }
        }


        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer (e);

            // Selection tints only the background passed to the focus frame. The line colour
            // starts from ForeColor.
            Color cBack = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
            Color cColor = ForeColor;
            bool bOnline = false;

            if( _onlineValue != null && _onlineValue.Valid && _onlineValue.Type == NWLOnlineValueType.typeBool)
            {
                uint? uiValue = _onlineValue.Value;
                if (uiValue != null)
                {
                    bOnline = true;
                    // Every flow state except FlowNotReached shows black for 0 and blue otherwise,
                    // and FlowNotReached shows gray. The wired-OR block below can still override
                    // with blue.
                    if (_onlineValue.FlowState == FlowControlState.FlowNotReached)
                    {
                        cColor = Color.Gray;
                    }
                    else
                    {
                        if (uiValue == 0)
                            cColor = Color.Black;
                        else
                            cColor = Color.Blue;
                    }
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

            // Focus fills a tinted band 2 pixels wider on each side and one pixel taller, then
            // draws the focus frame. Without focus, a light gray band marks the cell that the
            // parent NWLEditor reports under the mouse.
            if (Focused)
            {
                Brush brush = PaintObjects.GetBrush(Color.FromArgb(247, 226, 234));
                Rectangle r = AbsoluteBounds;
                r.Inflate(2, 0);
                r.Height += 1;
                e.Graphics.FillRectangle(brush, r);
                ControlPaint.DrawFocusRectangle(e.Graphics, r, cColor, cBack);
            }
            else
            {
                if (Control.Parent is NWLEditor && ((NWLEditor)Control.Parent).CellUnderMouse == this)
                {
                    Rectangle r = AbsoluteBounds;
                    r.Inflate(2, 0);
                    e.Graphics.FillRectangle(Brushes.LightGray, r);
                }
            }
            
            Pen pen = PaintObjects.GetPen(cColor);

            // Online draws three one-pixel lines at centre-1 to centre+1, otherwise one line at
            // the centre.
            int size = bOnline ? 3 : 1;
            int x = AbsoluteBounds.Left + (AbsoluteBounds.Width / 2);
            for (int i = 0; i < size; i++)
            {
                e.Graphics.DrawLine(pen, x - size / 2 + i, AbsoluteBounds.Top, x - size / 2 + i, AbsoluteBounds.Bottom);
            }

            // The top-level parent must be a GfxNetworkCell, which holds the current drag object
            // and point. The drop marker is painted only while that object is set.
            GfxNetworkCell gfxNetwork = TopLevelParent as GfxNetworkCell;
            Debug.Assert(gfxNetwork != null);
            if (gfxNetwork.DropObject != null)
            {
                PaintDropPositions(e, gfxNetwork.DropObject, gfxNetwork.DropPoint);
            }
        }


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


        #region INWLDropCell Members

        /// <summary>
        /// Left is tested before Right, and both use the same left-edge strip in Contains. When
        /// both sides accept, as for a Branch item, Left wins.
        /// </summary>
        public Pos GetDropPosition(object o, Point p)
        {
            Rectangle r;
            if (AcceptDropAt(o, Pos.Left) && Contains(Pos.Left, p, out r))
                return Pos.Left;
            if (AcceptDropAt(o, Pos.Right) && Contains(Pos.Right, p, out r))
                return Pos.Right;

            return Pos.None;
        }

        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                // Tag must hold a boxed long whenever a non-null object is tested. Its position
                // type is compared with one constant for the Left side and another for the Right
                // side.
                long lCellPos = NWLElementPosition.GetPositionType((long)Tag);
                if (o is IToolBoxItem)
                {
                    IToolBoxItem item = o as IToolBoxItem;
                    // Contacts and negated contacts follow the side rule. A Branch ignores the
                    // side and follows _bAllowInsertBranches. All other toolbox items are refused.
                    if (item == NWLToolBoxItem.Contact || item == NWLToolBoxItem.ContactNegated)
                    {
                        if (pos == Pos.Left && lCellPos == 0x800000000000L)
                            return true;
                        if (pos == Pos.Right && lCellPos == 0x900000000000L)
                            return true;                   
                    }
                    else if (item == NWLToolBoxItem.Branch)
                        return _bAllowInsertBranches;
                }
                else if (o is IBoxTree)
                {
                    IBoxTree innerBox = o as IBoxTree;
                    // Only operand boxes with operand type BOOL, in any letter case, pass. This
                    // branch is tested before IOperand, so any other box tree is refused even if
                    // it also implements IOperand.
                    if (innerBox is IBoxTreeOperand)
                    {
                        IBoxTreeOperand boxOp = innerBox as IBoxTreeOperand;
                        if (boxOp != null && string.Compare(boxOp.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (pos == Pos.Left && lCellPos == 0x800000000000L)
                                return true;
                            if (pos == Pos.Right && lCellPos == 0x900000000000L)
                                return true;
                        }
                    }
                }
                else if (o is IOperand)
                {
                    IOperand op = o as IOperand;
                    // Plain operands are accepted on a matching side unless flagged as jump or
                    // return.
                    if (!op.Flags.Jump && !op.Flags.Return)
                    {
                        if (pos == Pos.Left && lCellPos == 0x800000000000L)
                            return true;
                        if (pos == Pos.Right && lCellPos == 0x900000000000L)
                            return true;
                    }
                }
            }
            
            return false;

        }

        /// <summary>
        /// The marker appears when either side accepts the object, whichever it is. It is a 3-pixel
        /// gray band over the left-edge strip. When the drop point lies inside the strip it turns
        /// green and extends one pixel further each way, e.g. with Left=50 it grows from x 50..53
        /// to 49..54.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            if (AcceptDropAt(dropObj, Pos.Left) || AcceptDropAt(dropObj, Pos.Right))
            {
                Rectangle r;
                int iWidth = 3;
                bool bCurPos = Contains(Pos.Inside, dropPoint, out r);
                if (bCurPos)
                    iWidth += 1;

                Point[] pArray = new Point[4];
                pArray[0].X = r.Left;
                if (bCurPos)
                    pArray[0].X -= 1;
                pArray[0].Y = AbsoluteBounds.Top;
                pArray[1].X = r.Left + iWidth;
                pArray[1].Y = pArray[0].Y;

                pArray[2].X = pArray[1].X;
                pArray[2].Y = AbsoluteBounds.Bottom;
                pArray[3].X = pArray[0].X;
                pArray[3].Y = pArray[2].Y;

                Brush b = Brushes.LightGray;
                if (bCurPos)
                {
                    b = Brushes.LightGreen;
                    iWidth -= 1;
                }
                e.Graphics.FillPolygon(b, pArray);
                e.Graphics.DrawPolygon(Pens.Black , pArray);
            }
        }

        /// <summary>
        /// Always reads None and ignores any value assigned.
        /// </summary>
        public Pos HiddenInsertion
        {
            get
            {
                return Pos.None;
            }
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Inside, Left and Right all map to the same 3-pixel-wide strip at the cell's left edge,
        /// over its full height, and r is filled even when p misses. Any other position gives an
        /// empty rectangle and false.
        /// </summary>
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            if (position == Pos.Inside || position == Pos.Left || position == Pos.Right)
            {
                int iWidth = 3;
                r = new Rectangle(AbsoluteBounds.Left, AbsoluteBounds.Top, iWidth, AbsoluteBounds.Height);
                return r.Contains(p);
            }

            r = new Rectangle();
            return false;
        }

        public bool AllowInsertAssignments
        {
            get
            {
                return _bAllowInsertAssignments;
            }
            set
            {
                _bAllowInsertAssignments = value;
            }
        }

        public bool AllowInsertBoxes
        {
            get
            {
                return _bAllowInsertBoxes;
            }
            set
            {
                _bAllowInsertBoxes = value;
            }
        }

        public bool AllowInsertBranches
        {
            get
            {
                return _bAllowInsertBranches;
            }
            set
            {
                _bAllowInsertBranches = value;
            }
        }
    }
}
