/*
 * Implements an empty slot in the network that takes new elements and serves in the two-step
 * creation of LD branches. All painting happens in the cell layer, in this order: the slot frame,
 * hover and focus marks, a start-point or possible-end-point marker, then the drop marker for the
 * network's current drag object. AcceptDropAt decides what fits. GetDropPosition and
 * PaintDropPositions consult it only for Inside, and Contains makes the whole cell the hit area.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using PELTELOR.ElreVia.ToolBox;  // for accepting ToolBox-Items

    internal class NWLDropTargetConnectorCell : AbstractNWLConnectorCell
    {
        public NWLDropTargetConnectorCell()
        {
        }

        public NWLDropTargetConnectorCell(long lItemId) : base(lItemId)
        {
        }

        public override bool UserCanSelect
        {
            get
            {
                return true;
            }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            Color selBackColor = base.Selected ? Color.FromArgb(0xf7, 0xe2, 0xea) : base.BackColor;
            // Selected cells frame with a darkened selection colour, unselected ones with dark
            // gray.
            Color foreColor = base.Selected ? ControlPaint.Dark(selBackColor) : Color.DarkGray;
            e.Graphics.FillRectangle(PaintObjects.GetBrush(selBackColor), base.AbsoluteBounds);
            e.Graphics.DrawRectangle(PaintObjects.GetPen(foreColor), base.AbsoluteBounds);
            bool mouseHover = true;
            if ((base.Control.Parent is NWLEditor) && ((NWLEditor)base.Control.Parent).CellUnderMouse == this)
            {
                mouseHover = true;
                Rectangle rect = base.AbsoluteBounds;
                e.Graphics.FillRectangle(Brushes.LightGray, rect);
            }
            if (base.Focused)
            {
                Rectangle rect = base.AbsoluteBounds;
                rect.Inflate(-1, -1);
                rect.Height++;
                rect.Width++;
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, foreColor, selBackColor);
            }
            // A start point takes precedence, so a cell that is both shows only the salmon marker.
            if (StartPoint)
            {
                DrawStartPoint(e, mouseHover);
            }
            else if (PossibleEndPoint)
            {
                DrawPossibleEndPoint(e, mouseHover);
            }
            NWLNetworkCell network = base.TopLevelParent as NWLNetworkCell;
            System.Diagnostics.Debug.Assert(network != null);
            if (network.DropObject != null)
            {
                PaintDropPositions(e, network.DropObject, network.DropPoint);
            }
        }

        /// <summary>
        /// On hover the marker grows 2 pixels on each side; a 10x10 cell becomes 14x14, shifted 2
        /// pixels up and left.
        /// </summary>
        public override void DrawStartPoint(PaintEventArgs e, bool bHover)
        {
            Rectangle rect = base.AbsoluteBounds;
            if (bHover)
            {
                rect.Inflate(2, 2);
            }
            e.Graphics.FillRectangle(Brushes.Salmon, rect);
        }

        public override void DrawPossibleEndPoint(PaintEventArgs e, bool bHover)
        {
            Rectangle rect = base.AbsoluteBounds;
            if (bHover)
            {
                rect.Inflate(2, 2);
            }
            e.Graphics.FillRectangle(Brushes.LightBlue, rect);
        }

        /// <summary>
        /// A null object returns None before AcceptDropAt is consulted.
        /// </summary>
        public override Pos GetDropPosition(object o, Point p)
        {
            if (o == null)
            {
                return Pos.None;
            }
            Rectangle rect;
            if (AcceptDropAt(o, Pos.Inside) && Contains(Pos.Inside, p, out rect))
            {
                return Pos.Inside;
            }
            return Pos.None;
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            // Only NWLToolBoxItem objects can be accepted; box-tree entries, operands and names
            // are refused.
            if (((o != null) && (o is IToolBoxItem)))
            {
                NWLToolBoxItem item = o as NWLToolBoxItem;
                if (item == null)
                {
                    return false;  // happens if user drags something from PLCOpen editor
                }
                // Inside an editable network the slot takes contacts, boxes, coils, branches,
                // jumps and returns without any Accepts flag.
                if (((pos == Pos.Inside) && !((base.TopLevelParent as NWLNetworkCell).ReadOnly)) && (((item == NWLToolBoxItem.Contact) || (item == NWLToolBoxItem.ContactNegated)) || (item.IsBox || ((item == NWLToolBoxItem.Coil) || (item == NWLToolBoxItem.CoilSet) || (item == NWLToolBoxItem.CoilReset)) || ((item == NWLToolBoxItem.Branch) || (item == NWLToolBoxItem.LDBranch) || (item == NWLToolBoxItem.Jump)) || (item == NWLToolBoxItem.Return))))
                {
                    return true;
                }
                // LDBranchPoint drives branch creation. With no start point in the editor, the
                // cell is accepted as the start. Once a start exists, the cell must be a possible
                // end point and accept a branch end.
                if (((o == NWLToolBoxItem.LDBranchPoint) && (pos == Pos.Inside)) && (base.Control.Parent is NWLEditor))
                {
                    NWLCurrentSelection start = ((NWLEditor)base.Control.Parent).BranchStartPoint;
                    if (start == null)  // a start point is required, so is there one?
                    {
                        return true;  // if not -> we accept it for sure! (it becomes a start point)
                    }
                    if (!this.PossibleEndPoint)
                    { return false; }
                    // prevent the selection of this element as start point for the next mouse up event
                    if (AcceptsBranchEnd)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void PaintDropPositions(PaintEventArgs e, Object dropObj, Point dropPoint)
        {
            if (AcceptDropAt(dropObj, Pos.Inside))
            {
                Rectangle rect;
                // Hover enlarges the marker by 1 pixel on each side and turns it green; a 10x10
                // slot at (5,5) becomes 12x12 at (4,4).
                bool over = Contains(Pos.Inside, dropPoint, out rect);
                if (over)
                {
                    rect.Inflate(1, 1);  // a little bit bigger rectangle.
                }
                Brush brush = Brushes.LightGray;
                if (over)
                {
                    brush = Brushes.LightGreen;
                }
                e.Graphics.FillRectangle(brush, rect);
                e.Graphics.DrawRectangle(Pens.Black, rect);
            }
        }

        public override bool Contains(Pos position, Point p, out Rectangle r)
        {
            // Only Inside can hit, and it covers the whole bounds; any other position yields an
            // empty rectangle and false.
            if (position == Pos.Inside)
            {
                r = base.AbsoluteBounds;
                return r.Contains(p);
            }
            r = new Rectangle();
            return false;
        }

        /// <summary>
        /// Slots can never be deleted; the setter ignores assignments.
        /// </summary>
        public override bool CanDelete
        {
            get { return false; }
            set { }
        }

    }

}
