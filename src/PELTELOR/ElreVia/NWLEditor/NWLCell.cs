/*
 * Two cell types for a network editor canvas. GfxNetworkCell paints a network's left margin with
 * its number, a strip colored by modification state, and bookmark, breakpoint and execution
 * markers, and it works out where a dragged object may be dropped. GfxInformationCell only draws
 * an icon. During a drag, SetDropContext stores the dragged object and canvas point and sets the
 * drag effect; the next paint then calls PaintDropPositions, which uses AcceptDropAt and Contains
 * to draw the drop hints. Hit tests depend on a prior paint, because paint computes _iMarginWidth
 * and PaintDropPositions measures _sizeDropLabel, and Contains and CanBeginDrag read both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Object;
using PELTELOR.ElreVia.DeclarationEditor;
using PELTELOR.ElreVia.DocumentView;
using PELTELOR.ElreVia.ImageList;
using PELTELOR.ElreVia.InputAssistantPOU;
using PELTELOR.ElreVia.LibraryManager;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUtil;
using PELTELOR.ElreVia.OnlineUtil.Util;
using PELTELOR.ElreVia.OnlineUtil.Watch;
using PELTELOR.ElreVia.POU;
using PELTELOR.ElreVia.PouActionObject;
using PELTELOR.ElreVia.PouImplementationObject;
using PELTELOR.ElreVia.PouMethodObject;
using PELTELOR.ElreVia.PouObject;
using PELTELOR.ElreVia.PouPropertyObject;
using PELTELOR.ElreVia.PouTransitionObject;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Eine NWL-Netzwerk-Zelle.
    /// </summary>
    public class GfxNetworkCell : BaseNWLCell, IOnlineValue, INWLDragCell, INWLDropCell, IModificationCell
    {
        /// <summary>
        /// The object currently being dragged over this cell; SetDropContext sets it and clears it
        /// when given null, and while it is non-null the paint method draws drop hints.
        /// </summary>
        private object _draggedObject;
        /// <summary>
        /// The last drag point in canvas coordinates, kept so that a drag leaving the cell still
        /// triggers one repaint to erase the hints.
        /// </summary>
        private System.Drawing.Point _dragPoint;
        /// <summary>
        /// Size of the caption last measured for the Begin or End drop label; Contains uses it for
        /// those hot rectangles, so it stays zero-sized until a paint has shown such a label.
        /// </summary>
        private SizeF _sizeDropLabel;
        /// <summary>
        /// Width of the decoration strip to the right of the margin line; markers are sized from
        /// it, e.g. with 16 the breakpoint border is 16/2-3 = 5, giving a 10x10 circle centered 8
        /// px right of the margin and 8 px below the top.
        /// </summary>
        public static int DECORATION_SIZE = 16;
        private bool _bEmpty;
        /// <summary>
        /// Network number drawn in the margin; -1 is shown as "RET", and 1 is the only number for
        /// which a drop above the network is offered.
        /// </summary>
        private int _iNumber;
        private bool _bHasBookmark;
        private bool _bHasCurrentExecutionPosition;
        private BreakPointList _bpList = new BreakPointList();
        /// <summary>
        /// Execution rectangle relative to the cell; painting shifts it by the cell's absolute
        /// location.
        /// </summary>
        private Rectangle _rCurrentExecution;
        /// <summary>
        /// Recomputed on every paint from the font; it is 0 before the first paint, which makes the
        /// drop arrows minimal and the drag-start area empty.
        /// </summary>
        private int _iMarginWidth;
        /// <summary>
        /// Must be set before painting, since the paint method reads BACK_COLOR from it and casts
        /// the value to Color.
        /// </summary>
        private GfxCellAttributes _attrsMargin;
        /// <summary>
        /// Flag set of Pos values; when it contains End, the network offers no End drop and no
        /// toolbox Begin drop.
        /// </summary>
        private Pos _HiddenInsertion;
        private bool _outcommented;

        /// <summary>true wenn das Netzwerk auscommented ist</summary>
        public bool OutCommented
        {
            get { return _outcommented; }
            set { _outcommented = value; }
        }

        private INWLOnlineValue _onlineValue;
        private bool _bReadOnly;
        /// <summary>
        /// Modification flags; the margin strip takes the color of the first one set, in the order
        /// Added, Deleted, Changed, Accepted.
        /// </summary>
        private bool _bAdded, _bDeleted, _bChanged, _bAccepted;
        /// <summary>
        /// When set, paint draws a blue crossed box near the bottom of the cell.
        /// </summary>
        private bool _bDeletedAfter;
        private GfxCell _firstCell;
        private GfxCell _lastCell;

        

        /// <summary>
        /// Der Inhalts-Rechteck der Zelle.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(0, 0, this.Width, this.Height); }
        }

        /// <summary>
        /// Die bevorzugte Größe der Zelle
        /// </summary>
        public override System.Drawing.Size PreferredSize
        {
            get { return this.Size; }
        }

        /// <summary>
        /// Userinteraktion Move.
        /// </summary>
        public override bool UserCanMove
        {
            get { return false; }
        }
        /// <summary>
        /// Userinteraktion Resize.
        /// </summary>
        public override bool UserCanResize
        {
            get { return false;}
        }
        public override bool UserCanSelect
        {
            get { return true; }
        }
        /// <summary>The margin attributes</summary>
        public GfxCellAttributes AttributesMargin
        {
            get { return this._attrsMargin;}
            set { _attrsMargin = value; }
        }

    
       

        /// <summary>
        /// Draws after the base layer, in this order: margin, number, status strip, bookmark,
        /// breakpoint and execution markers, focus background, deleted-after mark, breakpoint and
        /// execution rectangles, and drop hints last. Because later drawing covers earlier drawing,
        /// the drop hints stay on top.
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // Ermittle Farben
            System.Drawing.Color clrForeColor = this.ForeColor;
            System.Drawing.Color clrBackColor = this.BackColor;
            System.Drawing.Color clrMarginBackColor = (System.Drawing.Color)_attrsMargin[StandardCellAttributes.BACK_COLOR];

            // NWL-Customization, special Code for NWL-Transactions
            if( this._bAdded )
            {
                clrMarginBackColor = Color.Green;
            }
            else if( this._bDeleted )
            {
                clrMarginBackColor = Color.Blue;
            }
            else if( this._bChanged )
            {
                clrMarginBackColor = Color.Red;
            }
            else if( this._bAccepted )
            {
                clrMarginBackColor = Color.Gold;
            }


            // Zeichne die Margin mit ihren Dekorationen

            this._iMarginWidth = 11 + (int)e.Graphics.MeasureString("12345", this.Font).Width;

            Rectangle rcMargin = this.AbsoluteBounds;
            rcMargin.Width = this._iMarginWidth;
            // Shrinks the margin by 2 px on each side, so the selection fill and focus rectangle
            // sit inside the separator line.
            rcMargin.Inflate(-2, -2);

            if (this.Selected)
            {
                Brush myBrush = PaintObjects.GetBrush(Color.FromArgb(247, 226, 234));
                e.Graphics.FillRectangle(myBrush, rcMargin);
            }

            if (this.Focused)
                ControlPaint.DrawFocusRectangle(e.Graphics, rcMargin, clrForeColor, clrBackColor);

            System.Drawing.Pen penTrennlinie = PaintObjects.GetMediumPen(clrForeColor);
            e.Graphics.DrawLine(penTrennlinie, this.AbsoluteBounds.Left + this._iMarginWidth, this.AbsoluteBounds.Top, this.AbsoluteBounds.Left + this._iMarginWidth, this.AbsoluteBounds.Bottom);

            string sNumber;
            if (_iNumber == -1)
                sNumber = "RET";
            else
                sNumber = _iNumber.ToString();
            Point ptNumber = this.AbsoluteLocation;
            // Right-aligns the number 1 px left of the separator; X comes from the margin width
            // alone and keeps the Y of the absolute location.
            ptNumber.X = this._iMarginWidth - (int)e.Graphics.MeasureString(sNumber, this.Font).Width - 1;

            e.Graphics.DrawString(sNumber, this.Font, PaintObjects.GetBrush(clrForeColor), ptNumber);

            // The status strip is DECORATION_SIZE wide, runs the full cell height and sits just
            // right of the separator line.
            Rectangle rcMarkNWLStatus = new Rectangle(new Point(AbsoluteLocation.X + _iMarginWidth + 1, AbsoluteLocation.Y), new Size(DECORATION_SIZE, AbsoluteBounds.Height));
            Brush brMarkNWLStatus = PaintObjects.GetBrush(clrMarginBackColor);
            e.Graphics.FillRectangle(brMarkNWLStatus, rcMarkNWLStatus);

            if (_bHasBookmark)
            {
                Rectangle rc = new Rectangle(new Point(AbsoluteLocation.X + this._iMarginWidth + 2, AbsoluteLocation.Y + 3), new Size(DECORATION_SIZE - 3, DECORATION_SIZE - 5));
                e.Graphics.FillRectangle(Brushes.Cyan, rc);
                e.Graphics.DrawRectangle(Pens.DarkCyan, rc);
            }

            // Any breakpoint makes the marker appear; the loop stops at the first enabled one, so
            // one enabled breakpoint draws a filled dark red circle and only disabled ones draw a
            // light gray circle.
            bool bHasBreakpoint = false;
            bool bBreakpointEnabled = false;
            foreach (BreakpointRect rect in _bpList.List())
            {
                bHasBreakpoint = true;
                if (rect.Enable)
                {
                    bBreakpointEnabled = true;
                    break;
                }
            }
            if (bHasBreakpoint)
            {
                Point p1 = new Point(this.AbsoluteLocation.X + this._iMarginWidth + DECORATION_SIZE / 2, this.AbsoluteLocation.Y + DECORATION_SIZE / 2);
                int border = DECORATION_SIZE / 2 - 3;
                Rectangle rc = new Rectangle(p1.X - border, p1.Y - border, 2 * border, 2 * border);

                if (bBreakpointEnabled)
                {
                    e.Graphics.FillEllipse(Brushes.DarkRed, rc);
                    e.Graphics.DrawEllipse(Pens.DarkRed, rc);
                }
                else
                {
                    e.Graphics.FillEllipse(Brushes.LightGray, rc);
                    e.Graphics.DrawEllipse(Pens.DarkRed, rc);
                }
            }

            if (_bHasCurrentExecutionPosition)
            {
                int x = this.AbsoluteLocation.X + this._iMarginWidth + 4;
                int y = this.AbsoluteLocation.Y + 4;
                // A small right-pointing arrow 8 px across: the shaft spans y+2 to y+6 and the
                // head runs from x+4 to the tip at x+8, y+4.
                Point[] pts = new Point[] {new Point(x, y+2),
		             new Point(x+4, y+2),
                     new Point(x+4, y),
                     new Point(x+8, y+4),
                     new Point(x+4, y+8),
                     new Point(x+4, y+6),
                     new Point(x, y+6),
                     new Point(x, y+2)};
                e.Graphics.FillPolygon(Brushes.Yellow, pts);

                e.Graphics.DrawPolygon(Pens.Black, pts);
            }
            // When the focused cell belongs to this network, the area from margin width +
            // DECORATION_SIZE + 3 to the right is refilled with the back color; that X is set
            // directly and the width stays the cell's full width.
            GfxCell focCell = this.Control.FocusedCell;
            if (focCell != null)
            {
                if (focCell.TopLevelParent == this)
                {
                    System.Drawing.Brush brZelle = PaintObjects.GetBrush(clrBackColor);
                    Rectangle rc = this.AbsoluteBounds;
                    rc.X = _iMarginWidth + DECORATION_SIZE + 3;
                    e.Graphics.FillRectangle(brZelle, rc);
                }
            }

            if (_bDeletedAfter)
            {
                // Netzwerk gelöscht, das auf dieses folgte
                Rectangle rc = new Rectangle(new Point(_iMarginWidth + DECORATION_SIZE + 20, AbsoluteBounds.Bottom - DECORATION_SIZE - 9), new Size(DECORATION_SIZE - 2, DECORATION_SIZE - 2));
                System.Drawing.Pen penDelete = PaintObjects.GetMediumPen(Color.Blue);
                e.Graphics.DrawRectangle(penDelete, rc);
                penDelete = PaintObjects.GetPen(Color.Blue);
                e.Graphics.DrawLine(penDelete, rc.X, rc.Y, rc.X + rc.Width, rc.Y + rc.Height);
                e.Graphics.DrawLine(penDelete, rc.X, rc.Y + rc.Height, rc.X + rc.Width, rc.Y);
            }

            // Each breakpoint carries its own rectangle relative to the cell; empty ones are
            // skipped, enabled ones are filled and disabled ones are only outlined.
            foreach (BreakpointRect rect in _bpList.List())
            {
                Rectangle rc = rect.Rect;
                if (!rc.IsEmpty)
                {
                    rc.Offset(this.AbsoluteBounds.Location);
                    if (rect.Enable)
                    {
                        e.Graphics.FillRectangle(Brushes.LightCoral, rc);
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(Pens.LightCoral, rc);
                    }
                }

            }

            if (_bHasCurrentExecutionPosition)
            {
                if (!_rCurrentExecution.IsEmpty)
                {
                    Rectangle rc = _rCurrentExecution;
                    rc.Offset(this.AbsoluteBounds.Location);
                    e.Graphics.FillRectangle(Brushes.Yellow, rc);
                }
            }

            // Drop hints appear only while SetDropContext holds a dragged object.
            if (DropObject != null)
            {
                this.PaintDropPositions(e, this.DropObject, this.DropPoint);
            }
        }


        #region IINWLDragCell Members

        /// <summary>
        /// Wann ist das Netzwerk leer (z.B. nur mit Sprungmarke).
        /// </summary>
        public bool EmptyNetwork
        {
            // An empty network is the only kind that accepts the Begin drop position.
            get { return _bEmpty; }
            set { _bEmpty = value; }
        }

        /// <summary>
        /// Called during drag-over with the event args, or with null to end the drag. It extracts
        /// the payload, records the point and object, forwards the effect decision to this cell and
        /// every nested cell, and repaints only when something visible changed.
        /// </summary>
        public void SetDropContext(DragEventArgs e)
        {
            object toBeDroped = null;
            
            // Null args end the drag; the repaint is skipped when nothing was being shown.
            if (e == null)
            {
                if (_draggedObject != null)
                {
                    _draggedObject = null;
                    this.Invalidate();
                }
                return;
            }

            if (e != null)
            {
                bool bInvalidate = false;
                bool bDroppingString = false;

                string sFormat = string.Empty;
                string[] formats = e.Data.GetFormats();
                // Only the first offered format decides the payload; the four known formats are
                // read directly, and the as-casts yield null for a payload of another type.
                if (formats.Length > 0)
                    sFormat = formats[0];
                switch (sFormat)
                {
                    case "DragNWLTree":
                        toBeDroped = e.Data.GetData("DragNWLTree");
                        break;
                    case "DragNWLBox":
                        toBeDroped = e.Data.GetData("DragNWLBox");
                        break;
                    case "DragNWLNetworks":
                        toBeDroped = e.Data.GetData("DragNWLNetworks") as INetwork[];
                        break;
                    case "DragNWLOutput":
                        toBeDroped = e.Data.GetData("DragNWLOutput") as IOperand;
                        break;
                    // Any other format falls back to a plain string if one is offered, and
                    // otherwise to a toolbox item built from the data object.
                    default:
                        // Verhindert Exceptions, wenn Explorer gedragt wird.
                        foreach (string sf in formats)
                        {
                            if (sf == "System.String")
                            {
                                bDroppingString = true;
                                toBeDroped = e.Data.GetData("System.String");
                                break;
                            }
                        }
                        if (!bDroppingString)
                        {
                            toBeDroped = Tools.ToolBoxItemFromDataObject(e.Data);
                        }
                        break;
                }

                // A repaint is needed when the payload differs by reference from the stored one.
                if (_draggedObject != toBeDroped)
                {
                    _draggedObject = toBeDroped;
                    bInvalidate = true;
                }

                // DropCell suchen
                Point pDropPoint = this.Control.PointToCanvas(((System.Windows.Forms.Control)this.Control).PointToClient(new Point(e.X, e.Y)));
                // Repaints when the pointer is inside now or was inside before, so hints are drawn
                // on entry and erased on exit.
                if (this.AbsoluteBounds.Contains(pDropPoint) || this.AbsoluteBounds.Contains(_dragPoint))
                    bInvalidate = true;

                _dragPoint = pDropPoint;
                if (this.AbsoluteBounds.Contains(pDropPoint))
                {
                    // Nested cells are visited first and the network cell last; each call may
                    // overwrite e.Effect, so the network cell's own decision wins when one of its
                    // positions is hit.
                    this.SetDropContextForEmbeddedCells(this.Cells, e, toBeDroped, pDropPoint);
                    this.SetDropContextForCell(this, e, toBeDroped, pDropPoint);
                }

                if (bInvalidate)
                    this.Invalidate();
            }
        }

        /// <summary>
        /// Finds the position with the stored _draggedObject but checks the type of the parameter;
        /// SetDropContext assigns both before calling. When no position is hit, e.Effect is left
        /// unchanged. Toolbox items and strings always copy. For other payloads, KeyState bit 8
        /// (the Ctrl key) copies when copying is allowed, and otherwise the drop moves if moving is
        /// allowed.
        /// </summary>
        private void SetDropContextForCell(INWLDropCell dropCell, DragEventArgs e, object draggedObject, Point p)
        {
            Pos position = dropCell.GetDropPosition(_draggedObject, p);
            if (position != Pos.None)
            {
                if (draggedObject is IToolBoxItem)
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
                if (draggedObject is string)
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
                if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                    e.Effect = DragDropEffects.Copy;
                else if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Depth-first walk over all nested cells at any depth; cells that do not implement
        /// INWLDropCell are skipped, but their children are still visited.
        /// </summary>
        private void SetDropContextForEmbeddedCells(GfxCellCollection cells, DragEventArgs e, object draggedObject, Point p)
        {
            foreach (GfxCell cell in cells)
            {
                INWLDropCell dropCell = cell as INWLDropCell;
                if (dropCell != null)
                {
                    this.SetDropContextForCell(dropCell, e, draggedObject, p);
                }
                if (cell.Cells.Count > 0)
                    this.SetDropContextForEmbeddedCells(cell.Cells, e, draggedObject, p);
            }
        }

        public object DropObject
        {
            get { return _draggedObject; }
        }

        public Point DropPoint
        {
            get { return _dragPoint; }
        }


        #endregion

        #region INWLDragCell Members

        /// <summary>
        /// Die Position des Netzwerkes im Body.
        /// </summary>
        public int Number
        {
            get { return _iNumber; }
            set { _iNumber = value; }
        }

        public bool HasBookmark
        {
            get { return _bHasBookmark; }
            set
            {
                if (_bHasBookmark != value)
                {
                    _bHasBookmark = value;
                    this.Invalidate();

                }
            }
        }

        public bool HasCurrentExecutionPosition
        {
            get { return _bHasCurrentExecutionPosition; }
            set
            {
                if (_bHasCurrentExecutionPosition != value)
                {
                    _bHasCurrentExecutionPosition = value;
                    this.Invalidate();
                }
            }
        }

        public Rectangle CurrentExecutionRectangle
        {
            set
            {
                if (_rCurrentExecution != value)
                {
                    _rCurrentExecution = value;
                    this.Invalidate();
                }
            }
        }

        public BreakPointList BreakPointList
        {
            get { return _bpList; }
        }

        public bool ReadOnly
        {
            get { return _bReadOnly; }
            set { _bReadOnly = value; }
        }

        #endregion

        #region INWLCell Members

        public GfxCell NavigationFirstCell
        {
            get { return _firstCell; }
            set { _firstCell = value;}
        }

        public GfxCell NavigationLastCell
        {
            get { return _lastCell; }
            set { _lastCell = value; }
        }

        /// <summary>
        /// Tries Up, Down, Begin and End in that order and returns the first position that is both
        /// accepted and under the point; a null object always gives None.
        /// </summary>
        public Pos GetDropPosition(object objectToDrop, System.Drawing.Point p)
        {
            if (objectToDrop != null)
            {
                Rectangle r;

                if (this.AcceptDropAt(objectToDrop, Pos.Up) && this.Contains(Pos.Up, p, out r))
                    return Pos.Up;
                if (this.AcceptDropAt(objectToDrop, Pos.Down) && this.Contains(Pos.Down, p, out r))
                    return Pos.Down;
                if (this.AcceptDropAt(objectToDrop, Pos.Begin) && this.Contains(Pos.Begin, p, out r))
                    return Pos.Begin;
                if (this.AcceptDropAt(objectToDrop, Pos.End) && this.Contains(Pos.End, p, out r))
                    return Pos.End;
            }
            return Pos.None;
        }

        /// <summary>
        /// Drop rules by payload type: a position is accepted only when a branch below returns
        /// true, and null or any unlisted type is rejected everywhere.
        /// </summary>
        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                if (o is IToolBoxItem)
                {

                    // A new network from the toolbox can go above the first network only, and
                    // below any network.
                    if (pos == Pos.Up && this.Number == 1 && o == NWLToolBoxItem.Network)
                        return true;
                    if (pos == Pos.Down && o == NWLToolBoxItem.Network)
                        return true;
                    // Begin takes any toolbox item except Input and ConversionBox, and only in an
                    // empty network whose End insertion is not hidden.
                    if (pos == Pos.Begin && this.EmptyNetwork && ((this._HiddenInsertion & Pos.End) == 0) && o != NWLToolBoxItem.Input && o != NWLToolBoxItem.ConversionBox)
                        return true;
                    // End takes only the output-like items: coils, set and reset coils, jump and
                    // return.
                    if (pos == Pos.End && (this._HiddenInsertion & Pos.End) == 0 && (o == NWLToolBoxItem.Coil || o == NWLToolBoxItem.CoilSet || o == NWLToolBoxItem.CoilReset || o == NWLToolBoxItem.Jump || o == NWLToolBoxItem.Return))
                        return true;
                }
                else if (o is IBoxTree)
                {

                    // A tree operand must have type BOOL, compared without case, for both Begin
                    // (empty network only) and End; a tree box is accepted only at Begin of an
                    // empty network.
                    IBoxTreeOperand operand = o as IBoxTreeOperand;
                    if (pos == Pos.Begin && this.EmptyNetwork && operand != null && string.Compare(operand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                    if (pos == Pos.End && operand != null && string.Compare(operand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                        return true;

                    IBoxTreeBox box = o as IBoxTreeBox;
                    if (pos == Pos.Begin && this.EmptyNetwork && box != null)
                        return true;

                }
                else if (o is INetwork[])
                {
                    // Dragged networks follow the same Up and Down rules as the toolbox network
                    // item.
                    if (pos == Pos.Up && this.Number == 1)
                        return true;
                    if (pos == Pos.Down)
                        return true;

                }
                else if (o is IOperand)
                {
                    // An operand can always go to End, but to Begin only in an empty network and
                    // only if it is neither a jump nor a return.
                    if (pos == Pos.End)
                        return true;
                    if (pos == Pos.Begin && this.EmptyNetwork && !(o as IOperand).Flags.Jump && !(o as IOperand).Flags.Return)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws a hint for each accepted position, using the same hot rectangles that Contains
        /// computes. The arrow size comes from the margin: with a margin of 46, 46/4 = 11 and
        /// 11/2+1 = 6, giving an arrow 24 px wide. If the cell is under 3*inset (here 18 px) tall,
        /// inset2 is 0 and the arrow loses its shaft.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            int margin = _iMarginWidth / 4;
            int inset = margin / 2 + 1;
            int inset2 = inset;
            Rectangle rcHot;
            Point[] pl;
            bool highlight;
            Brush brush;

            if (this.AbsoluteBounds.Height < (3 * inset))
                inset2 = 0;

            // Up
            if (this.AcceptDropAt(dropObj, Pos.Up))
            {
                highlight = this.Contains(Pos.Up, dropPoint, out rcHot);
                // A highlighted arrow grows by one inset unit and shifts 2 px left; the decrement
                // further down restores inset, so the Down arrow starts from the normal size.
                if (highlight)
                    inset++;
                int x0 = this.AbsoluteBounds.Left + inset;
                if (highlight)
                    x0 -= 2;
                int y0 = this.AbsoluteBounds.Top + inset;
                // Upward arrow: the tip is at x0+2*inset, one inset above the base line, and the
                // shaft hangs inset2 below it between x0+inset and x0+3*inset.
                pl = new Point[] {
								 new Point( x0, y0 ), 
								 new Point( x0 + 2*inset , y0 - inset ),
								 new Point( x0 + 4*inset , y0 ),
								 new Point( x0 + 3*inset , y0 ),
								 new Point( x0 + 3*inset , y0 + inset2 ),
								 new Point( x0 + inset , y0 + inset2 ),
								 new Point( x0 + inset , y0 )
							 };

                brush = Brushes.LightGray;
                if (highlight)
                {
                    brush = Brushes.LightGreen;
                    inset--;
                }
                e.Graphics.FillPolygon(brush, pl);
                e.Graphics.DrawPolygon(Pens.Black, pl);
            }

            // Down
            if (this.AcceptDropAt(dropObj, Pos.Down))
            {
                highlight = this.Contains(Pos.Down, dropPoint, out rcHot);
                if (highlight)
                    inset++;
                int x0 = this.AbsoluteBounds.Left + inset;
                if (highlight)
                    x0 -= 2;
                // Mirror image of the Up arrow, with its base 3 px plus one inset above the cell
                // bottom.
                int y0 = this.AbsoluteBounds.Bottom - 3 - inset;
                pl = new Point[] {
								 new Point( x0, y0 ), 
								 new Point( x0 + 2*inset , y0 + inset ),
								 new Point( x0 + 4*inset , y0 ),
								 new Point( x0 + 3*inset , y0 ),
								 new Point( x0 + 3*inset , y0 - inset2 ),
								 new Point( x0 + inset , y0 - inset2 ),
								 new Point( x0 + inset , y0 )
							 };
                brush = Brushes.LightGray;
                if (highlight)
                {
                    brush = Brushes.LightGreen;
                    inset--;
                }
                e.Graphics.FillPolygon(brush, pl);
                e.Graphics.DrawPolygon(Pens.Black, pl);
            }


            // Begin
            if (this.AcceptDropAt(dropObj, Pos.Begin))
            {
                string sCaption = Common.s_stStartHere;
                // A BOOL operand that is neither a jump nor a return gets the convert-to-contact
                // caption instead of the default start caption.
                IOperand operandToDrop = dropObj as IOperand;
                if (operandToDrop != null && string.Compare(operandToDrop.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0 && !operandToDrop.Flags.Jump && !operandToDrop.Flags.Return)
                    sCaption = Common.s_stConvertToContact;

                // The label is measured before calling Contains, so the Begin hot rectangle fits
                // this caption; GetDropPosition later hit-tests with whichever size was stored
                // last.
                _sizeDropLabel = e.Graphics.MeasureString(sCaption, this.Font);

                highlight = this.Contains(Pos.Begin, dropPoint, out rcHot);

                Brush brushDropPosition = Brushes.LightGray;
                int size = 1;
                // The label box grows by 1 px, or by 2 px when highlighted, and the text is offset
                // by the same amount.
                rcHot.Inflate(1, 1);
                if (highlight)
                {
                    rcHot.Inflate(1, 1);
                    size++;
                    brushDropPosition = Brushes.LightGreen;
                }
                e.Graphics.FillRectangle(brushDropPosition, rcHot);
                e.Graphics.DrawString(sCaption, this.Font, Brushes.Black, (float)(rcHot.Left + size), (float)(rcHot.Top + size));

                // draw border
                e.Graphics.DrawRectangle(Pens.Black, rcHot);

            }



            // End
            if (this.AcceptDropAt(dropObj, Pos.End) && (this._HiddenInsertion & Pos.End) == 0)
            {
                string sCaption = Common.s_stAddOutput;
                IBoxTreeOperand operandToDrop = dropObj as IBoxTreeOperand;
                // A BOOL tree operand gets the convert-to-coil caption.
                if (operandToDrop != null && string.Compare(operandToDrop.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                    sCaption = Common.s_stConvertToCoil;

                _sizeDropLabel = e.Graphics.MeasureString(sCaption, this.Font);
                int size = 1;
                highlight = this.Contains(Pos.End, dropPoint, out rcHot);

                brush = Brushes.LightGray;
                rcHot.Inflate(1, 1);
                if (highlight)
                {
                    rcHot.Inflate(1, 1);
                    size++;
                    brush = Brushes.LightGreen;
                }
                e.Graphics.FillRectangle(brush, rcHot);
                e.Graphics.DrawString(sCaption, this.Font, Brushes.Black, (float)(rcHot.Left + size), (float)(rcHot.Top + size));
                e.Graphics.DrawRectangle(Pens.Black, rcHot);
            }
        }

        public Pos HiddenInsertion
        {
            get { return _HiddenInsertion; }
            set { _HiddenInsertion = value; }
        }

        /// <summary>
        /// Computes the hot rectangle for a position into r and reports whether p lies inside it;
        /// the painter uses r for drawing. Up and Down are strips 4*inset wide at the top and above
        /// the bottom. Begin and End use the stored label size and sit 6 px above the bottom. Any
        /// other position gives an empty rectangle and false.
        /// </summary>
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            int margin = _iMarginWidth / 4;
            int inset = margin / 2 + 1;
            int inset2 = inset;
            // Unlike the painter, the shaft height here drops to zero only for network 1.
            if (this.AbsoluteBounds.Height < (3 * inset) && this.Number == 1)
                inset2 = 0;

            switch (position)
            {
                case Pos.Up:
                    r = new Rectangle(AbsoluteBounds.X + inset, AbsoluteBounds.Top, 4*inset, inset + inset2);
                    break;
                case Pos.Down:
                    r = new Rectangle(AbsoluteBounds.X + inset, AbsoluteBounds.Bottom-3-inset-inset2, 4*inset, inset + inset2);
                    break;
                case Pos.Begin:
                    // Begin label starts two margin widths from the cell's left edge.
                    r = new Rectangle(AbsoluteBounds.Left + 2 * _iMarginWidth, AbsoluteBounds.Bottom - (int)_sizeDropLabel.Height - 6, (int)_sizeDropLabel.Width, (int)_sizeDropLabel.Height);
                    break;
                case Pos.End:
                    // End is right-aligned to the control's Right edge, which is in its parent's
                    // coordinates, minus the vertical scrollbar width, then moved left by the
                    // label width plus its height.
                    int right = ((System.Windows.Forms.Control)this.Control).Right - SystemInformation.VerticalScrollBarWidth;
                    r = new Rectangle(right - (int)_sizeDropLabel.Width - (int)_sizeDropLabel.Height, AbsoluteBounds.Bottom - (int)_sizeDropLabel.Height - 6, (int)_sizeDropLabel.Width, (int)_sizeDropLabel.Height);
                    break;
                default:
                    r = new Rectangle();
                    return false;

            }
            return r.Contains(p);
        }

        /// <summary>
        /// A drag can start only from the margin strip; before the first paint the margin width is
        /// 0 and no point qualifies.
        /// </summary>
        public bool CanBeginDrag(Point p)
        {
            Rectangle r = this.AbsoluteBounds;
            r.Width = _iMarginWidth;
            return r.Contains(p);
        }


        #endregion

        #region IOnlineValue Members

        public INWLOnlineValue OnlineValue
        {
            get { return this._onlineValue; }
            set { this._onlineValue = value; }
        }
        #endregion

        #region IModificationCell Members

        public bool Added
        {
            get { return this._bAdded; }
            set { this._bAdded = value; }
        }

        public bool Deleted
        {
            get { return this._bDeleted; }
            set { this._bDeleted = value; }
        }

        public bool Changed
        {
            get { return this._bChanged; }
            set { this._bChanged = value; }
        }

        public bool Accepted
        {
            get { return this._bAccepted; }
            set { this._bAccepted = value; }
        }

        public bool DeletedAfter
        {
            get { return this._bDeletedAfter; }
            set { this._bDeletedAfter = value; }
        }

        /// <summary>
        /// DeletedBefore and Inserted always return false and ignore assigned values.
        /// </summary>
        public bool DeletedBefore
        {
            get { return false; }
            set { }
        }

        public bool Inserted
        {
            get { return false; }
            set { }
        }

        #endregion
    }

    /// <summary>
    /// A cell that stretches its icon over its absolute bounds when painted; its preferred size is
    /// 16x16, and it cannot be moved, resized or selected. Hint and OfferAutoRepair are only
    /// stored.
    /// </summary>
    public class GfxInformationCell : BaseNWLCell
	{
		private System.Drawing.Icon _icon;
		private string _stHint;
		private bool _bOfferAutorepair;

		public System.Drawing.Icon Icon
		{
			get{ return _icon;}
			set{  _icon = value;}
		}

		public string Hint
		{
			get{ return _stHint;}
			set{ _stHint = value;}
		}

		public bool OfferAutoRepair
		{
			get{ return _bOfferAutorepair;}
			set{ _bOfferAutorepair = value;}
		}

		/// <summary>
		/// Der Inhalts-Rechteck der Zelle.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get{return new Rectangle(0, 0, this.Width, this.Height);}
		}
		/// <summary>
		/// Die bevorzugte Größe der Zelle
		/// </summary>
		public override System.Drawing.Size PreferredSize
		{
			get{ return new Size(16, 16);}
		}
		/// <summary>
		/// Userinteraktion Move.
		/// </summary>
		public override bool UserCanMove
		{
			get	{return false;}
		}
		/// <summary>
		/// Userinteraktion Resize.
		/// </summary>
		public override bool UserCanResize
		{
			get{return false;}
		}
		public override bool UserCanSelect
		{
			get{return false;}
		}

		/// <summary>
		/// Draws the icon after the base layer, scaled to the cell's absolute bounds.
		/// </summary>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer (e);

			// Zeichne Icon
			e.Graphics.DrawIcon(_icon, this.AbsoluteBounds);
		}
		
	}


	
}
