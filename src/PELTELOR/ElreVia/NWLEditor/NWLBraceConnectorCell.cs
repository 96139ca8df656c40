/*
 * Draws a brace connector and handles drops on it. The connector is a thin vertical element: a
 * single line, or a rectangle when Doubled. Painting colours it from the attached online value and
 * its wired-or value, then marks focus or mouse hover. Drag and drop runs through linked
 * overrides: GetDropPosition asks AcceptDropAt about the left side and then the right side, and
 * uses Contains for the hit area. PaintDropPositions draws a marker over that same 3-pixel strip
 * whenever either side accepts. The position type stored in the cell's Tag decides which side
 * takes contacts and operands.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ToolBox;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    internal class NWLBraceConnectorCell : AbstractNWLConnectorCell
    {
        /// <summary>
        /// Compared with NWLElementPosition.GetPositionType of the Tag in AcceptDropAt; a cell
        /// whose type matches neither constant takes no contacts, operands or BOOL names on any
        /// side.
        /// </summary>
        private const long ElementPositionLeft = 0x800000000000L;
        private const long ElementPositionRight = 0x900000000000L;

        public NWLBraceConnectorCell(long lItemId, bool bInput)
            : base(lItemId, bInput, 0)
        {
        }

        public bool AllowParallelConversion
        {
            get;
            set;
        }

        /// <summary>
        /// Only a cell with an empty DisplayRectangle is unselectable.
        /// </summary>
        public override bool UserCanSelect
        {
            get
            {
                if (DisplayRectangle.IsEmpty)
                {
                    return false;
                }
                return true;
            }
        }

        public bool Doubled
        {
            get;
            set;
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            Color selBackColor = base.Selected ? Color.FromArgb(0xf7, 0xe2, 0xea) : base.BackColor;
            Color foreColor = base.ForeColor;
            bool framePainted = false;
            // A valid BOOL online value that has a reading turns on the filled or thick frame. It
            // is gray when flow has not reached the cell, black for 0 and blue for any other
            // value. Without a reading the thin gray line is used.
            if (((null != _online) && _online.Valid) && (_online.Type == NWLOnlineValueType.typeBool))
            {
                if (_online.Value.HasValue)
                {
                    framePainted = true;
                    if (_online.FlowState == FlowControlState.FlowNotReached)
                    {
                        foreColor = Color.Gray;
                    }
                    else if (_online.Value.Value == 0)
                    {
                        foreColor = Color.Black;
                    }
                    else
                    {
                        foreColor = Color.Blue;
                    }
                }
                else
                {
                    framePainted = false;
                    foreColor = Color.Gray;
                }
            }
            // A nonzero BOOL wired-or value overrides the colour above; for example Value 0 with
            // WiredOr 1 paints a blue filled or thick frame.
            if (((null != _online) && (null != _online.WiredOr)) && (_online.WiredOr.Valid && (_online.WiredOr.Type == NWLOnlineValueType.typeBool)))
            {
                uint? m = _online.WiredOr.Value;
                if (m.HasValue && (m.Value != 0))
                {
                    framePainted = true;
                    foreColor = Color.Blue;
                }
            }
            if (base.Focused)
            {
                Brush brush = PaintObjects.GetBrush(Color.FromArgb(0xf7, 0xe2, 0xea));
                Rectangle rect = base.AbsoluteBounds;
                // The focus area grows 3 pixels wider when Doubled and 4 otherwise, and 1 pixel
                // taller; a 10-pixel-wide cell gives 13 or 14 pixels.
                if (Doubled)
                {
                    rect.Inflate(1, 0);
                    rect.Width++;
                }
                else
                {
                    rect.Inflate(2, 0);
                }
                rect.Height++;
                e.Graphics.FillRectangle(brush, rect);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, foreColor, selBackColor);
            }
            else if ((base.Control.Parent is NWLEditor) && ((NWLEditor)base.Control.Parent).CellUnderMouse == this)
            {
                // Reached only when the cell is unfocused and the parent NWLEditor reports this
                // cell under the mouse; the hover fill is 4 pixels wider than the cell.
                Rectangle rect = base.AbsoluteBounds;
                rect.Inflate(2, 0);
                e.Graphics.FillRectangle(Brushes.LightGray, rect);
            }
            Pen pen = PaintObjects.GetPen(foreColor);
            // Doubled cells fill their bounds when a frame is painted and only outline them
            // otherwise.
            if (Doubled)
            {
                if (framePainted)
                {
                    Brush brush = PaintObjects.GetBrush(foreColor);
                    e.Graphics.FillRectangle(brush, base.AbsoluteBounds);
                }
                else
                {
                    e.Graphics.DrawRectangle(pen, base.AbsoluteBounds);
                }
            }
            else
            {
                // A single brace is one vertical line at the horizontal centre; for example Left
                // 20 and Width 7 give x 23. A painted frame swaps in the thick pen.
                int posX = base.AbsoluteBounds.Left + (base.AbsoluteBounds.Width / 2);
                if (framePainted)
                {
                    pen = PaintObjects.GetThickPen(foreColor);
                }
                e.Graphics.DrawLine(pen, posX, base.AbsoluteBounds.Bottom, posX, base.AbsoluteBounds.Top);
            }
        }

        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            // The cell must sit under an NWLNetworkCell, which the assert checks only in debug
            // builds; drop markers appear only while that network holds a drag object.
            NWLNetworkCell network = base.TopLevelParent as NWLNetworkCell;
            System.Diagnostics.Debug.Assert(network != null);
            if (network.DropObject != null)
            {
                PaintDropPositions(e, network.DropObject, network.DropPoint);
            }
        }

        public override Pos GetDropPosition(object o, Point p)
        {
            Rectangle rect;
            // Left is tested before Right, and Contains returns the same strip for both. An object
            // accepted on both sides, such as a branch, therefore resolves to Left.
            if (AcceptDropAt(o, Pos.Left) && Contains(Pos.Left, p, out rect))
            {
                return Pos.Left;
            }
            if (AcceptDropAt(o, Pos.Right) && Contains(Pos.Right, p, out rect))
            {
                return Pos.Right;
            }
            return Pos.None;
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                NWLEditor networkEditor = base.Control.Parent as NWLEditor;
                // The cast requires Tag to hold a boxed long.
                long eType = NWLElementPosition.GetPositionType((long)this.Tag);
                if (o is IToolBoxItem)
                {
                    IToolBoxItem item = o as IToolBoxItem;
                    // Contacts are accepted only on the side that matches the position type.
                    if ((item == NWLToolBoxItem.Contact) || (item == NWLToolBoxItem.ContactNegated))
                    {
                        if ((pos == Pos.Left) && (eType == ElementPositionLeft))
                        {
                            return true;
                        }
                        if ((pos == Pos.Right) && (eType == ElementPositionRight))
                        {
                            return true;
                        }
                    }
                    else if (item == NWLToolBoxItem.Branch)
                    {
                        // Branches follow AcceptsBranch alone, whatever the side.
                        return AcceptsBranch;
                    }
                }
                else if (o is IBoxTree)
                {
                    IBoxTree item = o as IBoxTree;
                    if (item is IBoxTreeOperand)
                    {
                        IBoxTreeOperand ibox = item as IBoxTreeOperand;
                        // The operand type is compared to BOOL ignoring case, so "bool" also
                        // matches.
                        if ((ibox != null) && (String.Compare(ibox.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            if ((pos == Pos.Left) && (eType == ElementPositionLeft))
                            {
                                return true;
                            }
                            if ((pos == Pos.Right) && (eType == ElementPositionRight))
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (o is IOperand)
                {
                    IOperand ibox = o as IOperand;
                    // Operands flagged as jump or return are refused; other operands follow the
                    // same side rule as contacts.
                    if (!ibox.Flags.Jump && !ibox.Flags.Return)
                    {
                        if ((pos == Pos.Left) && (eType == ElementPositionLeft))
                        {
                            return true;
                        }
                        if ((pos == Pos.Right) && (eType == ElementPositionRight))
                        {
                            return true;
                        }
                    }
                }
                else if (o is String)
                {
                    PELTELOR.ElreVia.Core.LanguageModel.IType type;
                    // Without an NWLEditor parent the lookup gets project handle 0 and Guid.Empty.
                    // The name is accepted only if a declaration comes back with a Bool type.
                    String declaration = Common.GetVariableToDeclare((null == networkEditor ? 0 : networkEditor.ProjectHandle), (null == networkEditor ? Guid.Empty : networkEditor.ObjectGuid), o as String, out type);
                    if ((false == String.IsNullOrEmpty(declaration)) && (null != type) && (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool))
                    {
                        if ((pos == Pos.Left) && (eType == ElementPositionLeft))
                        {
                            return true;
                        }
                        if ((pos == Pos.Right) && (eType == ElementPositionRight))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override void PaintDropPositions(System.Windows.Forms.PaintEventArgs e, Object dropObj, Point dropPoint)
        {
            // The marker spans the 3-pixel strip from Contains. When the drop point is inside that
            // strip, the marker is 4 pixels long, starts 1 pixel further left and turns green. For
            // example, Left 20 gives x 20 to 23, or 19 to 24.
            if (AcceptDropAt(dropObj, Pos.Left) || AcceptDropAt(dropObj, Pos.Right))
            {
                Rectangle rect;
                int lengthRect = 3;
                bool mouseIsInsideArrow = this.Contains(Pos.Inside, dropPoint, out rect);
                if (mouseIsInsideArrow)
                    lengthRect++;  // for 1 pixel more at and abbreviate pixel at the position where the element is dropped.
                Point[] anchorPts = new Point[4];
                anchorPts[0].X = rect.Left;
                
                if (mouseIsInsideArrow)
                    anchorPts[0].X--;
                anchorPts[0].Y = base.AbsoluteBounds.Top;
                anchorPts[1].X = rect.Left + lengthRect;
                anchorPts[1].Y = anchorPts[0].Y;
                anchorPts[2].X = anchorPts[1].X;
                anchorPts[2].Y = base.AbsoluteBounds.Bottom;
                anchorPts[3].X = anchorPts[0].X;
                anchorPts[3].Y = anchorPts[2].Y;
                Brush brush = Brushes.LightGray;
                if (mouseIsInsideArrow)
                {
                    brush = Brushes.LightGreen;
                    lengthRect--;
                }
                e.Graphics.FillPolygon(brush, anchorPts);
                e.Graphics.DrawPolygon(Pens.Black, anchorPts);
            }
        }

        public override bool Contains(Pos position, Point p, out Rectangle r)
        {
            // Inside, Left and Right share one hit strip: the leftmost 3 pixels over the full
            // height. Rectangle.Contains excludes the right edge, so Left 20 covers x 20 to 22.
            if ((position == Pos.Inside) || (position == Pos.Left) || (position == Pos.Right))
            {
                int width = 3;  // 3 pixels to the right side of the NWLBraceConnector
                r = new Rectangle(base.AbsoluteBounds.Left, base.AbsoluteBounds.Top, width, base.AbsoluteBounds.Height);
                return r.Contains(p);
            }
            r = new Rectangle();
            return false;
        }

        /// <summary>
        /// Brace connectors can never be deleted; the setter ignores assignments.
        /// </summary>
        public override bool CanDelete
        {
            get { return false; }
            set { }
        }
    }
}
