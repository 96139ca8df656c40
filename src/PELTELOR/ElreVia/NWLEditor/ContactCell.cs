/*
 * Draws and handles one contact or coil symbol in a network editor, along with three small helper
 * types. NWLContactCell paints a square symbol centred in its bounds, the wires to its left and
 * right coloured from its online value, an optional modifier character and, while the parent
 * network cell holds a drag object, the drop markers. For drag and drop, AcceptDropAt holds the
 * rules for each position, and Contains gives the hit rectangle for each position. GetDropPosition
 * and PaintDropPositions both use these two, so the marker that is drawn and the area that reacts
 * to the mouse stay the same. The other types are a cancel event argument carrying pending text, a
 * page-break label record, and an auxiliary monitoring text cell that reflects a primary
 * monitoring cell's forced and constant flags.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.OnlineServer;
using PELTELOR.ElreVia.Refactoring.UI;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region NWLContactCell
    /// <summary>
    /// Cell for one contact or coil; the Coil flag changes both how the symbol is drawn and which
    /// drops it accepts.
    /// </summary>
    internal class NWLContactCell : AbstractNWLBasicCell, IHasOnlineValue, INWLDragCell,
        INWLDropCell, IHasRelatedMonitoringCell
    {
        #region Attributes
        /// <summary>
        /// True draws the bracket-shaped coil and hides the right wire; false draws the two-bar
        /// contact.
        /// </summary>
        private bool _bCoil;
        private bool _bAllowSplit;
        private bool _bNoDropBoxes;
        /// <summary>
        /// Character drawn inside the symbol; the value 0 means no modifier is drawn.
        /// </summary>
        private char _cModifier;
        /// <summary>
        /// Flags that hide the Left and/or Right drop arrows in PaintDropPositions; Up, Down and
        /// Inside markers ignore it.
        /// </summary>
        private Pos _HiddenInsertion;
        /// <summary>
        /// Null means offline painting; when it is an NWLCalculatedOnlineValue on a contact, the
        /// wire colours come from its output and its input 0.
        /// </summary>
        private INWLOnlineValue _online;
        private NWLMonitoringTextCell _monitoringTextCell;
        #endregion Attributes

        #region Cell
        public NWLContactCell(long nItemId) : base(nItemId)
        {
            _monitoringTextCell = null;
        }
        #endregion Cell

        #region Size
        /// <summary>
        /// Local coordinates with origin 0,0, unlike AbsoluteBounds, which the painting code uses.
        /// </summary>
        public override Rectangle DisplayRectangle { 
            get { return new Rectangle(0, 0, Width, Height); } 
        }
        public override Size PreferredSize
        {
            get { return base.Size; }
        }
        #endregion Size

        #region Sensitivity
        public override bool UserCanMove { get { return false; } }
        public override bool UserCanResize { get { return false; } }
        public override bool UserCanSelect { get { return true; } }
        #endregion Sensitivity

        #region Paint
        /// <summary>
        /// Paints the layers in order: selection fill, online flow box, symbol, focus rectangle,
        /// wires, modifier, and finally the drop markers, so each layer covers the one before it.
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // A pink fill marks selection; otherwise the cell background is used, and the outline
            // below is a darker shade of that fill.
            Color clr1 = Selected ? Color.FromArgb(247, 226, 234) : base.BackColor;
            // Darkening Transparent has no visible effect, so a transparent fill takes ForeColor
            // for the outline instead.
            Color clr2 = clr1 != Color.Transparent ? ControlPaint.Dark(clr1) : base.ForeColor;

            Size size;
            Brush br1 = PaintObjects.GetBrush(clr1);
            Pen p1 = PaintObjects.GetPen(clr2);
            Rectangle rectVar = AbsoluteBounds;

            // Makes a square the height of the cell, centred horizontally, then shrinks it by 1 px
            // per side; for example, bounds Left 0, Right 100, Height 20 give X 40, Width 20, then
            // 41..59 after Inflate(-1,-1).
            rectVar.X = (rectVar.Left + rectVar.Right - rectVar.Height) / 2;
            rectVar.Width = rectVar.Height;
            rectVar.Inflate(-1, -1);

            // Selection area is the symbol square grown 3 px per side plus 1 px on right and
            // bottom; the focus rectangle below uses the same geometry.
            Rectangle rectElement = rectVar;
            rectElement.Inflate(3, 3);
            rectElement.Width += 1;
            rectElement.Height += 1;

            if (Selected)
                e.Graphics.FillRectangle(br1, rectElement);

            // Bars are 2 px wide when an online value is present and 3 px otherwise.
            int w = _online != null ? 2 : 3;

            // Flow box extends 4 px past the symbol: light gray when the flow is not reached,
            // attribute colours when it is reached, and left transparent for any other state.
            if (_online != null)
            {
                Color backColor = Color.Transparent;
                Color foreColor = Color.Transparent;
                if (_online.FlowState == FlowControlState.FlowNotReached)
                {
                    backColor = ControlPaint.Light(Color.LightGray);
                    foreColor = ControlPaint.Dark(backColor);
                }
                else if (_online.FlowState == FlowControlState.FlowReached)
                {
                    backColor = (Color)Attr.FlowControlBox[StandardCellAttributes.BACK_COLOR];
                    foreColor = (Color)Attr.FlowControlBox[StandardCellAttributes.FORE_COLOR];
                }
                Rectangle r = rectVar;
                r.Inflate(4, 4);
                e.Graphics.FillRectangle(PaintObjects.GetBrush(backColor), r);
                e.Graphics.DrawRectangle(PaintObjects.GetPen(foreColor), r);
            }

            if (_bCoil) // coil
            {
                // Coil halves are 8-point polygons: outer corners set back 2 px and mid points at
                // about a quarter and three quarters of the height; with Top 0 and Height 18 the
                // mid points fall at y 4 and 13.
                Point[] p = new Point[8];
                p[0].X = rectVar.Left + 2; p[0].Y = rectVar.Top;
                p[1].X = rectVar.Left; p[1].Y = (rectVar.Top + rectVar.Bottom - rectVar.Height / 2) / 2;
                p[2].X = rectVar.Left; p[2].Y = (rectVar.Top + rectVar.Bottom + rectVar.Height / 2) / 2;
                p[3].X = rectVar.Left + 2; p[3].Y = rectVar.Bottom;
                p[4].X = rectVar.Left + w + 2; p[4].Y = rectVar.Bottom;
                p[5].X = rectVar.Left + w; p[5].Y = (rectVar.Top + rectVar.Bottom + rectVar.Height / 2) / 2;
                p[6].X = rectVar.Left + w; p[6].Y = (rectVar.Top + rectVar.Bottom - rectVar.Height / 2) / 2;
                p[7].X = rectVar.Left + w + 2; p[7].Y = rectVar.Top;
                // Moves the left bracket 1 px outward; the right bracket below is moved 1 px to
                // the right the same way.
                for (int i = 0; i < 8; i++)
                    p[i].X -= 1;
                e.Graphics.FillPolygon(br1, p);
                e.Graphics.DrawPolygon(p1, p);


                p[0].X = rectVar.Right - 2; p[0].Y = rectVar.Top;
                p[1].X = rectVar.Right; p[1].Y = (rectVar.Top + rectVar.Bottom - rectVar.Height / 2) / 2;
                p[2].X = rectVar.Right; p[2].Y = (rectVar.Top + rectVar.Bottom + rectVar.Height / 2) / 2;
                p[3].X = rectVar.Right - 2; p[3].Y = rectVar.Bottom;
                p[4].X = rectVar.Right - w - 2; p[4].Y = rectVar.Bottom;
                p[5].X = rectVar.Right - w; p[5].Y = (rectVar.Top + rectVar.Bottom + rectVar.Height / 2) / 2;
                p[6].X = rectVar.Right - w; p[6].Y = (rectVar.Top + rectVar.Bottom - rectVar.Height / 2) / 2;
                p[7].X = rectVar.Right - w - 2; p[7].Y = rectVar.Top;
                for (int i = 0; i < 8; i++)
                    p[i].X += 1;
                e.Graphics.FillPolygon(br1, p);
                e.Graphics.DrawPolygon(p1, p);

            }
            else // contact
            {
                // Contact: two vertical bars of width w; the left bar starts 1 px left of the
                // square and the right bar ends 1 px past it.
                e.Graphics.FillRectangle(br1, rectVar.Left - 1, rectVar.Top, w, rectVar.Height);
                e.Graphics.DrawRectangle(p1, rectVar.Left - 1, rectVar.Top, w, rectVar.Height);

                e.Graphics.FillRectangle(br1, rectVar.Right - w + 1, rectVar.Top, w, rectVar.Height);
                e.Graphics.DrawRectangle(p1, rectVar.Right - w + 1, rectVar.Top, w, rectVar.Height);
            }
            if (Focused)
            {
                Rectangle r = rectVar;
                r.Inflate(3, 3);
                r.Width += 1;
                r.Height += 1;
                ControlPaint.DrawFocusRectangle(e.Graphics, r, clr2, clr1);
            }

            // Both wires run at the vertical middle of the cell and default to black and 1 px
            // wide.
            int yLine = (AbsoluteBounds.Top + AbsoluteBounds.Bottom) / 2;
            Color clrFore = Color.Black;
            Color clrForeRight = Color.Black;
            Color clrModifier = Color.Black;
            int wLine = 1;
            int wRightLine = 1;
            // On a transparent background the wire and modifier colours follow ForeColor instead
            // of black.
            if (BackColor == Color.Transparent)
            {
                clrFore = ForeColor;
                clrForeRight = ForeColor;
                clrModifier = ForeColor;
            }

            // For a contact, the right wire shows the output (the WiredOr value when it exists and
            // is valid) and the left wire shows input 0. Each wire is gray when its value is null
            // or its flow is not reached, black when the value is 0, and blue otherwise.
            NWLCalculatedOnlineValue oCalc = _online as NWLCalculatedOnlineValue;
            if (!_bCoil && oCalc != null) // contact
            {
                if (oCalc.Valid)
                {
                    // The right wire becomes 3 px whenever the calculated value is valid, even if
                    // the value itself is null.
                    wRightLine = 3;
                    if (oCalc.WiredOr != null && oCalc.WiredOr.Valid)
                    {
                        uint? nVal = oCalc.WiredOr.Value;
                        if (nVal.HasValue)
                        {
                            if (oCalc.WiredOr.FlowState == FlowControlState.FlowNotReached)
                                clrForeRight = Color.Gray;
                            else
                                clrForeRight = (nVal == 0) ? Color.Black : Color.Blue;
                        }
                        else
                            clrForeRight = Color.Gray;
                    }
                    else
                    {
                        uint? nVal = oCalc.Value;
                        if (nVal.HasValue)
                        {
                            if (_online.FlowState == FlowControlState.FlowNotReached)
                                clrForeRight = Color.Gray;
                            else
                                clrForeRight = (nVal == 0) ? Color.Black : Color.Blue;
                        }
                        else
                            clrForeRight = Color.Gray;
                    }
                }
                // The left wire becomes 3 px only when input 0 is valid and has a value.
                INWLOnlineValue oInput = oCalc.GetInput(0);
                if (oInput != null && oInput.Valid)
                {
                    uint? nVal = oInput.Value;
                    if (nVal.HasValue)
                    {
                        wLine = 3;
                        if (oInput.FlowState == FlowControlState.FlowNotReached)
                            clrFore = Color.Gray;
                        else
                            clrFore = (nVal == 0) ? Color.Black : Color.Blue;
                    }
                    else
                        clrFore = Color.Gray;
                }
            }
            else if (_bCoil && _online != null && _online.Valid)
            {
                uint? nVal = _online.Value;
                if (nVal.HasValue)
                {
                    wLine = 3;
                    if (_online.FlowState == FlowControlState.FlowNotReached)
                        clrFore = Color.Gray;
                    else if (_online.FlowState == FlowControlState.FlowReached || _online.FlowState == FlowControlState.Monitored)
                        clrFore = (nVal == 0) ? Color.Black : Color.Blue;
                }
                else
                    clrFore = Color.Gray;
            }

            Pen p2 = PaintObjects.GetAnyPen(clrFore, wLine);
            Pen p21 = PaintObjects.GetAnyPen(clrForeRight, wRightLine);
            // A thick coil wire starts 1 px left of the cell edge; coils never get a right wire.
            e.Graphics.DrawLine(p2, AbsoluteBounds.Left + (wLine == 3 && _bCoil ? -1 : 0), yLine, rectVar.Left - 1, yLine);
            if (!_bCoil) e.Graphics.DrawLine(p21, rectVar.Right + 1, yLine, AbsoluteBounds.Right, yLine);

            // Shrinks the square by the measured size of "R", so the computed centre minus half a
            // glyph puts the character roughly in the middle; with a 20x20 square and a 10x14
            // glyph, the text starts 5 px right and 3 px down from the square's corner.
            if (_cModifier != 0)
            {
                size = e.Graphics.MeasureString("R", Font).ToSize();

                rectVar.Width -= size.Width;
                rectVar.Height -= size.Height;

                Point point = new Point((rectVar.Left + rectVar.Right + 1) / 2, (rectVar.Top + rectVar.Bottom + 1) / 2);
                // This brush is created and disposed here instead of being taken from
                // PaintObjects.
                using (Brush br = new SolidBrush(clrModifier))
                {
                    e.Graphics.DrawString(_cModifier.ToString(), Font, br, point);
                }
            }

            // The parent network cell holds the current drag object and point; markers are painted
            // only while a drag is in progress.
            NWLNetworkCell oParent = TopLevelParent as NWLNetworkCell;
            System.Diagnostics.Debug.Assert(oParent != null);
            if (oParent.DropObject != null)
            {
                PaintDropPositions(e, oParent.DropObject, oParent.DropPoint);
            }
        }
        #endregion Paint

        #region Persistence
        /// <summary>
        /// Plain stored flags; setting them does not repaint the cell.
        /// </summary>
        public bool Coil { get { return _bCoil; } set { _bCoil = value; } }
        public bool NoDropBoxes { get { return _bNoDropBoxes; } set { _bNoDropBoxes = value; } }
        public char Modifier { get { return _cModifier; } set { _cModifier = value; } }
        #endregion Persistence

        #region IDropCell

        /// <summary>
        /// Decides whether o may be dropped at pos. Pos is tested as flags, so a combined value
        /// passes a Left|Right test if either bit is set. Returns false for null, and for an item
        /// whose Id matches the element id split from this cell's Tag, so a cell cannot be dropped
        /// onto itself.
        /// </summary>
        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o == null)
                return false;

            NWLEditor oEditor = null;
            if (Control.Parent is NWLEditor)
            {
                oEditor = Control.Parent as NWLEditor;
            }

            if (Tag is long && o is PELTELOR.ElreVia.NWLObject.INWLItem)
            {
                long id, row;
                NWLElementPosition.Split((long)Tag, out id, out row);
                if (id == ((NWLObject.INWLItem)o).Id)
                    return false;
            }
            // Toolbox items must be NWLToolBoxItem. A contact accepts contacts and boxes at its
            // sides and parallel contacts above or below. A coil accepts coils only at Up and
            // Inside. Inside on either kind accepts the same kind as a replacement.
            if (o is IToolBoxItem)
            {
                NWLToolBoxItem oItem = o as NWLToolBoxItem;
                if (oItem == null)
                    return false;

                if ((pos & (Pos.Left | Pos.Right)) > 0 && !Coil)
                {
                    if (oItem == NWLToolBoxItem.Contact || oItem == NWLToolBoxItem.ContactNegated)
                        return true;
                    if (oItem.IsBox)
                        return true;
                }
                if ((pos & (Pos.Up | Pos.Down)) > 0 && !Coil)
                {
                    if (oItem == NWLToolBoxItem.ContactParallel || oItem == NWLToolBoxItem.ContactParallelNegated)
                        return true;
                }

                if (pos == Pos.Up && Coil)
                {
                    if (oItem == NWLToolBoxItem.Coil || oItem == NWLToolBoxItem.CoilSet || oItem == NWLToolBoxItem.CoilReset)
                        return true;
                }

                // Branch items are accepted at Right on contacts and coils alike, but only when
                // AllowSplit is set and the network is not read-only.
                if (pos == Pos.Right)
                {
                    if (oItem == NWLToolBoxItem.Branch || oItem == NWLToolBoxItem.LDBranch)
                    {
                        if (AllowSplit && !(TopLevelParent as NWLNetworkCell).ReadOnly)
                            return true;
                    }
                }
                if (!Coil && pos == Pos.Inside)
                {
                    if (oItem == NWLToolBoxItem.Contact || oItem == NWLToolBoxItem.ContactNegated)
                        return true;
                }

                if (Coil && pos == Pos.Inside)
                {
                    if (oItem == NWLToolBoxItem.Coil || oItem == NWLToolBoxItem.CoilReset || oItem == NWLToolBoxItem.CoilSet)
                        return true;
                }
            }
            else
            {
                // A box tree dragged while the editor is dragging a box connector cell is refused
                // at every position.
                if (oEditor != null && o is NWLObject.IBoxTree && oEditor.DraggedCell is NWLBoxConnectorCell)
                {
                    return false;
                }

                if (o is NWLObject.IBoxTree)
                {
                    NWLObject.IBoxTree oBoxTree = o as NWLObject.IBoxTree;

                    if (oBoxTree is NWLObject.IBoxTreeOperand)
                    {
                        NWLObject.IBoxTreeOperand oBoxTreeOperand = oBoxTree as NWLObject.IBoxTreeOperand;

                        // A BOOL operand on a contact is accepted without checking pos, so it is
                        // accepted at every position, Inside and None included.
                        if (!Coil && oBoxTreeOperand != null && String.Compare(oBoxTreeOperand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                            return true;

                        if (pos == Pos.Up)
                            return true;

                        if (pos == Pos.Down && !Coil)
                            return true;
                    }

                    // Box trees of this type are accepted on either side of a contact, whether
                    // Ordinary is set or not.
                    NWLObject.IBoxTreeBox4 oBoxTreeBox6 = oBoxTree as NWLObject.IBoxTreeBox4;
                    if (oBoxTreeBox6 != null)
                    {
                        if (((pos & (Pos.Left | Pos.Right)) > 0) && oBoxTreeBox6.Ordinary && !Coil)
                            return true;

                        if (((pos & (Pos.Left | Pos.Right)) > 0) && !oBoxTreeBox6.Ordinary && !Coil)
                            return true;
                    }
                }
                else if (o is NWLObject.IOperand)
                {
                    NWLObject.IOperand oOperand = o as NWLObject.IOperand;
                    // A plain operand goes to a coil only at Up or Inside; a contact takes it at
                    // any position unless it is flagged Jump or Return.
                    if (pos == Pos.Up & Coil)
                        return true;

                    if (pos == Pos.Inside & Coil)
                        return true;

                    if (!Coil && !(oOperand.Flags.Jump || oOperand.Flags.Return))
                        return true;
                }
                else if (o is string)
                {
                    IType type;
                    // Dropped text is resolved to a variable; without an editor, project handle 0
                    // and Guid.Empty are passed. Only a Bool-typed result is accepted: anywhere on
                    // a contact, only at Up on a coil.
                    string vname = Common.GetVariableToDeclare(oEditor == null ? 0 : oEditor.ProjectHandle, oEditor == null ? Guid.Empty : oEditor.ObjectGuid, o as string, out type);

                    if (!string.IsNullOrEmpty(vname) && type != null && type.Class == TypeClass.Bool)
                    {
                        if (!Coil || pos == Pos.Up)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks positions in the fixed order Left, Right, Up, Down, Inside and returns the first
        /// that both accepts the object and contains p. Where hit rectangles overlap, the earlier
        /// position wins.
        /// </summary>
        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            if (objectToDrop == null)
                return Pos.None;

            Rectangle r;
            if (AcceptDropAt(objectToDrop, Pos.Left))
            {
                if (Contains(Pos.Left, p, out r))
                    return Pos.Left;
            }
            if (AcceptDropAt(objectToDrop, Pos.Right))
            {
                if (Contains(Pos.Right, p, out r))
                    return Pos.Right;
            }
            if (AcceptDropAt(objectToDrop, Pos.Up))
            {
                if (Contains(Pos.Up, p, out r))
                    return Pos.Up;
            }
            if (AcceptDropAt(objectToDrop, Pos.Down))
            {
                if (Contains(Pos.Down, p, out r))
                    return Pos.Down;
            }
            if (AcceptDropAt(objectToDrop, Pos.Inside))
            {
                if (Contains(Pos.Inside, p, out r))
                    return Pos.Inside;
            }
            return Pos.None;
        }

        /// <summary>
        /// Read by PaintDropPositions only for the Left and Right arrows.
        /// </summary>
        public Pos HiddenInsertion { get { return _HiddenInsertion; } set { _HiddenInsertion = value; } }

        /// <summary>
        /// Draws a marker for each accepted position at the rectangle from Contains. Left and Right
        /// get diamonds, Up and Down get triangles, Inside gets a text label. The marker under
        /// dropPoint is filled green and drawn 1 px larger.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            // With Height 24: half height 12, side-arrow width 12/4+2 = 5 (a 10 px diamond), and
            // later up/down width 12/4+1 = 4 (an 8 px triangle), matching Contains.
            int nArrowHalfHeight = AbsoluteBounds.Height/2;
            int nArrowWidth = nArrowHalfHeight/4 + 2;
            Rectangle rectPos;
            Point[] p = new Point[4];
            Brush brush;

            // left
            if (AcceptDropAt(dropObj, Pos.Left) && ((_HiddenInsertion & Pos.Left) == 0))
            {
                bool bDropPoint = Contains(Pos.Left, dropPoint, out rectPos);
                p[0].X = rectPos.Left;
                if (bDropPoint)
                {
                    p[0].X -= 1;
                    // The width grows by 1 only for the highlighted marker and is reduced again
                    // below, so the next marker keeps the normal size.
                    nArrowWidth += 1;
                }
                // Diamond points: left tip on the middle line, top and bottom w away, right tip 2w
                // from the left, so it fills the 2w-wide hit square.
                p[0].Y = (AbsoluteBounds.Top + AbsoluteBounds.Bottom)/2;
                p[1].X = p[0].X + nArrowWidth;
                p[1].Y = p[0].Y - nArrowWidth;
                p[2].X = p[1].X + nArrowWidth;
                p[2].Y = p[0].Y;
                p[3].X = p[1].X;
                p[3].Y = p[0].Y + nArrowWidth;
                brush = Brushes.LightGray;
                if (bDropPoint)
                {
                    brush = Brushes.LightGreen;
                    nArrowWidth -= 1;
                }
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(Pens.Black, p);
            }
            
            // right
            if (AcceptDropAt(dropObj, Pos.Right) && ((_HiddenInsertion & Pos.Right) == 0))
            {
                bool bDropPoint = Contains(Pos.Right, dropPoint, out rectPos);
                p[0].X = rectPos.Left;
                if (bDropPoint)
                {
                    p[0].X -= 1;
                    nArrowWidth += 1;
                }
                p[0].Y = (AbsoluteBounds.Top + AbsoluteBounds.Bottom)/2;
                p[1].X = p[0].X + nArrowWidth;
                p[1].Y = p[0].Y - nArrowWidth;
                p[2].X = p[1].X + nArrowWidth;
                p[2].Y = p[0].Y;
                p[3].X = p[1].X;
                p[3].Y = p[0].Y + nArrowWidth;
                brush = Brushes.LightGray;
                if (bDropPoint)
                {
                    brush = Brushes.LightGreen;
                    nArrowWidth -= 1;
                }
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(Pens.Black, p);
            }

            // up
            nArrowWidth = nArrowHalfHeight/4 + 1;
            if (AcceptDropAt(dropObj, Pos.Up))
            {
                bool bDropPoint = Contains(Pos.Up, dropPoint, out rectPos);
                p = new Point[3];
                p[0].X = rectPos.Left;
                if (bDropPoint)
                {
                    p[0].X -= 1;
                    nArrowWidth += 1;
                }
                // Up triangle has its base on the hit rectangle's bottom edge and its apex 2w
                // above; the Down triangle below mirrors this from the top edge.
                p[0].Y = rectPos.Bottom;
                p[1].X = p[0].X + nArrowWidth;
                p[1].Y = p[0].Y - 2*nArrowWidth;
                p[2].X = p[1].X + nArrowWidth;
                p[2].Y = p[0].Y;
                
                brush = Brushes.LightGray;
                if (bDropPoint)
                {
                    brush = Brushes.LightGreen;
                    nArrowWidth -= 1;
                }
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(Pens.Black, p);
            }

            // down
            if (AcceptDropAt(dropObj, Pos.Down))
            {
                bool bDropPoint = Contains(Pos.Down, dropPoint, out rectPos);
                if (bDropPoint)
                {
                    nArrowWidth += 1;
                }
                p = new Point[3];
                p[0].X = rectPos.Left;
                if (bDropPoint)
                {
                    p[0].X -= 1;
                }
                p[0].Y = rectPos.Top;
                p[1].X = p[0].X + nArrowWidth;
                p[1].Y = p[0].Y + 2*nArrowWidth;
                p[2].X = p[1].X + nArrowWidth;
                p[2].Y = p[0].Y;

                brush = Brushes.LightGray;
                if (bDropPoint)
                {
                    brush = Brushes.LightGreen;
                    nArrowWidth -= 1;
                }
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(Pens.Black, p);
            }

            //box
            if (AcceptDropAt(dropObj, Pos.Inside))
            {
                // Inside label is centred on the whole cell and padded 1 px, or 2 px when
                // highlighted; its hit area is still the symbol square from Contains, not the
                // label rectangle.
                string stText = Strings.ReplaceShortCut;

                SizeF size = e.Graphics.MeasureString(stText, Font);
                Rectangle rectText =
                    new Rectangle((AbsoluteBounds.Left + AbsoluteBounds.Right - (int) size.Width)/2,
                        (AbsoluteBounds.Bottom + AbsoluteBounds.Top - (int) size.Height)/2,
                        (int) size.Width, (int) size.Height);

                int nPixels = 1;
                bool bDropPoint = Contains(Pos.Inside, dropPoint, out rectPos);
                
                brush = Brushes.LightGray;

                rectText.Inflate(1, 1);
                if (bDropPoint)
                {
                    rectText.Inflate(1, 1);
                    nPixels += 1;
                    brush = Brushes.LightGreen;
                }
                e.Graphics.FillRectangle(brush, rectText);
                e.Graphics.DrawString(stText, Font, Brushes.Black,
                    rectText.Left + nPixels, rectText.Top + nPixels);
                e.Graphics.DrawRectangle(Pens.Black, rectText);
            }
        }
        
        /// <summary>
        /// Returns in r the marker rectangle for position and whether p lies inside it. For bounds
        /// Left 0, Right 100, Top 0, Height 24: Left is (24,7,10,10), Right is (71,7,10,10), Up is
        /// (74,0,8,8), Down is (74,16,8,8), Inside is (39,1,22,22).
        /// </summary>
        public bool Contains(Pos position, Point p, out Rectangle r )
        {
            int nArrowHalfHeight = AbsoluteBounds.Height/2;
            int nArrowWidth = nArrowHalfHeight/4+2;

            switch (position)
            {
                case Pos.Left:
                    // Left marker starts one cell height in from the left edge, which keeps it
                    // beside the wire and clear of the cell edge.
                    r = new Rectangle(AbsoluteBounds.Left + nArrowHalfHeight*2,
                        (AbsoluteBounds.Top + AbsoluteBounds.Bottom)/2 - nArrowWidth, nArrowWidth*2, nArrowWidth*2);
                    break;
                case Pos.Right:
                    r = new Rectangle(AbsoluteBounds.Right - nArrowHalfHeight*2 - nArrowWidth,
                        (AbsoluteBounds.Top + AbsoluteBounds.Bottom)/2 - nArrowWidth, nArrowWidth*2, nArrowWidth*2);
                    break;
                case Pos.Up:
                    nArrowWidth = nArrowHalfHeight/4 + 1;
                    // Up and Down markers sit one cell height right of the centre, past the symbol
                    // square, whose half width is only half the height.
                    r = new Rectangle((AbsoluteBounds.Right + AbsoluteBounds.Left)/2 + nArrowHalfHeight*2,
                        AbsoluteBounds.Top, nArrowWidth*2, nArrowWidth*2);
                    break;
                case Pos.Down:
                    nArrowWidth = nArrowHalfHeight/4 + 1;
                    r = new Rectangle((AbsoluteBounds.Right + AbsoluteBounds.Left)/2 + nArrowHalfHeight*2,
                        AbsoluteBounds.Bottom - nArrowWidth*2, nArrowWidth*2, nArrowWidth*2);
                    break;
                case Pos.Inside:
                    // Same square as the painted symbol, so a replace drop must land on the symbol
                    // itself.
                    r = AbsoluteBounds;
                    r.X = (r.Left + r.Right - r.Height)/2;
                    r.Width = r.Height;
                    r.Inflate(-1, -1);
                    break;
                default:
                    // Unknown positions, Pos.None included, return an empty rectangle and false.
                    r = new Rectangle();
                    return false;
            }
            return r.Contains(p);
        }

        /// <summary>
        /// Drag can start within the symbol square grown 4 px per side, which is the same area as
        /// the online flow box.
        /// </summary>
        public bool CanBeginDrag(Point p)
        {
            Rectangle rect = AbsoluteBounds;

            rect.X = (rect.Left + rect.Right - rect.Height)/2;
            rect.Width = rect.Height;
            rect.Inflate(4, 4);

            return rect.Contains(p);
        }
        #endregion IDropCell

        #region Online
        /// <summary>
        /// Assigning a new value does not repaint; the cell shows it at its next paint.
        /// </summary>
        public INWLOnlineValue Online {get {return _online;}
            set {_online = value;}
        }
        #endregion Online

        #region IHasRelatedMonitoringCell
        /// <summary>
        /// Controls whether AcceptDropAt allows Branch and LDBranch items at Right.
        /// </summary>
        public bool AllowSplit{get {return _bAllowSplit;} set{_bAllowSplit = value;}}

        public NWLMonitoringTextCell MonitoringCell { get { return _monitoringTextCell; } set { _monitoringTextCell = value; } }
        #endregion IHasRelatedMonitoringCell
    }
    #endregion NWLContactCell

    #region class AfterEditCancelEventArgs
    /// <summary>
    /// Cancelable event data that carries the edited text not yet applied; a handler sets the
    /// inherited Cancel to reject it.
    /// </summary>
    public class AfterEditCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        private string _stPendingText;
        public AfterEditCancelEventArgs(string stPendingText)
        {
            _stPendingText = stPendingText;
        }
        public string PendingText
        {
            get { return _stPendingText; }
        }
    }
    #endregion AfterEditCancelEventArgs

    #region PageBreakLabel
    /// <summary>
    /// Record of a label and its position; the direction flag is false unless given.
    /// </summary>
    public class PageBreakLabel 
    {
        public int _iPosition;
        public string _stLabel;
        public bool _bLeftToRight;

        public PageBreakLabel(string stLabel, int iPosition, bool bLeftToRight = false)
        {
            _iPosition = iPosition;
            _stLabel = stLabel;
            _bLeftToRight = bLeftToRight;
        }
    }


    #endregion PageBreakLabel

    #region class NWLAuxMonitoringTextCell

    /// <summary>
    /// Read-only companion to a primary monitoring cell: it cannot be edited, selected or reached
    /// by keyboard, and it draws the primary's forced or constant badge.
    /// </summary>
    class NWLAuxMonitoringTextCell : NWLTextCell, IHasOnlineValue
    {
        #region Attributes
        NWLMonitoringTextCell _primaryMonitoringCell;
        object _objPrepared;
        INWLOnlineValue _online;
        #endregion Attributes

        #region Construction
        public NWLAuxMonitoringTextCell(NWLMonitoringTextCell primaryMonitoringCell)
        {
            _primaryMonitoringCell = primaryMonitoringCell;
            Editable = false;
            // Copies the primary's Online reference once; a later change to the primary's Online
            // is not seen unless Online is set here too.
            _online = _primaryMonitoringCell.Online;
        }
        #endregion Construction

        #region Size
        public override Size PreferredSize
        {
            get { return base.Size; }
        }

        public Size SizeOriginal { get; set; }
        #endregion Size

        #region Sensitivity
        public override bool UserCanSelect
        {
            get { return false; }
        }

        public override bool UserCanSelectByKeyboard
        {
            get { return false; }
        }
        #endregion Sensitivity

        #region Paint
        /// <summary>
        /// The box and text are drawn only while a prepared value is set; the forced or constant
        /// badge and the message indication are drawn in any case.
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            Color clrFore, clrBack, clrBorder;
            clrFore = ForeColor;
            clrBack = BackColor;
            clrBorder = ControlPaint.Dark(clrBack);

            Rectangle r = AbsoluteBounds;
            // The string format is built once, on first paint, from the current alignment and
            // vertically centred; alignment changes made later do not reach it.
            if (_format == null)
            {
                _format = new StringFormat(StringFormat.GenericDefault);
                _format.Alignment = _alignment;
                _format.LineAlignment = StringAlignment.Center;
            }

            if (_objPrepared != null)
            {
                Brush brush = PaintObjects.GetBrush(clrFore);
                e.Graphics.FillRectangle(PaintObjects.GetBrush(clrBack), r);
                Pen pen = PaintObjects.GetPen(clrBorder);
                e.Graphics.DrawRectangle(pen, r);
                Rectangle r1 = r;
                // Text rectangle is 5 px wider than the box, so the text may run slightly past the
                // right border.
                r1.Width += 5;
                e.Graphics.DrawString(Text, Font, brush, r1, _format);
            }

            // Forced is checked before Constant, so when both are set only the red "F" square is
            // drawn; each badge is a square of the cell height at the left edge.
            if (_primaryMonitoringCell.Forced)
            {
                Rectangle rectFrc = new Rectangle(new Point(AbsoluteBounds.Left, AbsoluteBounds.Top), new System.Drawing.Size(r.Height, r.Height));
                e.Graphics.FillRectangle(Brushes.DarkRed, rectFrc);
                e.Graphics.DrawString("F", Font, Brushes.White, rectFrc, _format);
            }
            else if (_primaryMonitoringCell.Constant)
            {
                Rectangle rectFrc = new Rectangle(new Point(AbsoluteBounds.Left, AbsoluteBounds.Top), new System.Drawing.Size(r.Height, r.Height));
                e.Graphics.FillRectangle(Brushes.DarkGreen, rectFrc);
                e.Graphics.DrawString("C", Font, Brushes.White, rectFrc, _format);
            }
            DrawMessageIndication(e.Graphics);
        }

        /// <summary>
        /// Holds the value prepared for this cell; a non-null value turns on the box and text in
        /// painting.
        /// </summary>
        public object Prepared
        {
            get { return _objPrepared; }
            set { _objPrepared = value; }
        }
        /// <summary>
        /// Double-click asks the hosting NWLEditor, if the parent is one, to prepare a value for
        /// this cell.
        /// </summary>
        protected override void OnDoubleClick(System.EventArgs e)
        {
            base.OnDoubleClick(e);
            NWLEditor ctrl = Control.Parent as NWLEditor;
            if (ctrl != null)
            {
                ctrl.PrepareValue(this);
            }
        }
        #endregion Paint

        #region Online
        public INWLOnlineValue Online { get { return _online; } set { _online = value; } }
        #endregion Online
    }
    #endregion
}
