/*
 * Draws an output element of a network. Assignments, coils and jumps show a triangle before a
 * child text cell; a return shows its own text between two triangles. Either kind can carry a
 * negation circle. Wire colour and thickness follow the online value, inverted when negated. The
 * cell also paints selection, hover, change-tracking and focus frames, plus delete marks. It works
 * as a drag source and as a drop target at a small marker in its upper-right corner, which accepts
 * certain toolbox items and BOOL operands. TriangleSize must be set before sizing or painting,
 * because nearly all geometry scales with it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.GfxDocument;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.NWLObject;
using System.Diagnostics;


namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
    /// Defines common properties for Assignment, Coil SET, Coil RESET, Jumps and Return
	/// </summary>
	internal class NWLExecutionControlCell : AbstractNWLBasicCell, IHasOnlineValue, INWLDragCell, INWLDropCell
	{
        private INWLOnlineValue   _online;
        private NWLTextCell  _textCell;
        private bool         _bReturn;
        private Size         _triangleSize;
        private bool         _bNegation;
        private int          _ySpace;

		/// <summary>
		/// Only non-return elements get a child NWLTextCell. For a return, _textCell stays null,
		/// GetTextCell returns null, and Text is measured and drawn directly.
		/// </summary>
		public NWLExecutionControlCell(long nItemId, bool bReturn) : base(nItemId)
        {
            _bReturn = bReturn;
            if (bReturn == false)
            {
                _textCell = new NWLTextCell();
                Cells.Add(_textCell);
            }
        }

        /// <summary>
        /// Returns the textcell
        /// </summary>
        /// <returns></returns>
        internal NWLTextCell GetTextCell()
        {
            return _textCell;
        }

        /// <summary>
        /// Returns true, if element is a return statement
        /// </summary>
        public bool Return
        {
            get { return _bReturn; }
        }
        /// <summary>
        /// If true, element is negated
        /// </summary>
        public bool Negation
        {
            get { return _bNegation; }
            set { _bNegation = value; }
        }

        /// <summary>
        /// Defines the additional space above
        /// </summary>
        public int VerticalSpace
        {
            get { return _ySpace; }
            set { _ySpace = value; }
        }

        /// <summary>
        /// Return the rectangle for displaying the cell
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                // The content area starts 2 px in from the left and _ySpace−2 px from the top, and
                // its height excludes the extra vertical space.
                return new Rectangle(2, _ySpace-2, Width-2, Height-_ySpace);
            }
        }
        /// <summary>
        /// Gets the preferred size of the cell
        /// </summary>
        /// <param name="measurementGraphics"></param>
        /// <returns></returns>
        public override Size GetPreferredSize( Graphics measurementGraphics)
        {
            if ( measurementGraphics == null)
                throw new ArgumentNullException( "measurementGraphics");

            Size size;
            // A return is its measured text plus room for two triangles, each with 4 px spacing.
            // Example: text 40×12, triangle 6×10, _ySpace 5 gives 40+2·10=60 wide and 12+5+4=21
            // high.
            if(_bReturn == true)
            {
                size = measurementGraphics.MeasureString( Text, Font).ToSize();
                size.Width += 2*(_triangleSize.Width+4);
                size.Height += _ySpace+4;
            }
            else
            {
                // The text cell's size is widened to at least two triangles and raised to at least
                // one triangle height, then the left triangle and the vertical space are added.
                // Example: text 30×12, triangle 6×10, _ySpace 0 gives max(30,12)+10=40 wide and
                // max(12,10)+2=14 high.
                size = _textCell.GetPreferredSize( measurementGraphics, -1);
                size.Width = Math.Max(size.Width, TriangleSize.Width*2);
                size.Height = Math.Max(size.Height, TriangleSize.Height);
                // an the left hand side
                size.Width += _triangleSize.Width + 4;
                size.Height += _ySpace+2;
            }
            // add the negation symbol, if needed
            if (_bNegation)
                size.Width += _triangleSize.Width;

            return size;
        }

        /// <summary>
        /// Size of the Tiangle
        /// </summary>
        public Size TriangleSize
        {
            get { return _triangleSize; }
            set { _triangleSize = value; }
        }

        /// <summary>
        /// The preferred Size of the cell
        /// </summary>
        public override Size PreferredSize
        {
            get { return Size; }
        }

        /// <summary>
        /// The user can not move the cell
        /// </summary>
        public override bool UserCanMove
        {
            get { return false; }
        }
        /// <summary>
        /// The User can not resize the cell
        /// </summary>
        public override bool UserCanResize
        {
            get { return false; }
        }
        /// <summary>
        /// The user can selcet the cell
        /// </summary>
        public override bool UserCanSelect
        {
            get { return true; }
        }
        /// <summary>
        /// Paint the cell
        /// </summary>
        /// <param name="e"> The PaintEventArgs</param>
        protected override void OnPaintCellLayer( PaintEventArgs e)
        {
            base.OnPaintCellLayer( e);

            // Selection uses a fixed light background, and the foreground is a darker shade of it.
            Color back = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
            // prepare pens
            Color fore = Selected ? ControlPaint.Dark(back) : ForeColor;

            // brushes
            Brush backBrush;
         
            int errorwidth = 1;
            // A non-null online value switches to a 3 px pen: black for 0 and blue otherwise, with
            // the two swapped when negated, so a negated value of 1 is black. A null value gives
            // gray at 1 px. An invalid or missing online value keeps the selection colour or
            // ForeColor.
            if(_online != null && _online.Valid == true)
            {
                uint? value = _online.Value;
                if(value != null)
                {
                    fore = Color.Black;
                    errorwidth = 3;
                    switch(value)
                    {			
                        case 0:
                            fore=Color.Black;
                            if (_bNegation == true)
                                fore = Color.Blue;
                            break;			
                        default:
                            fore=Color.Blue;
                            if (_bNegation == true)
                                fore = Color.Black;
                            break;
                    }
                }
                else
                    fore = Color.Gray;
            }

            Pen   p1 = PaintObjects.GetAnyPen(fore, errorwidth);
            Pen   p2 = PaintObjects.GetAnyPen(fore, 1);
            Pen   p3 = PaintObjects.GetAnyPen(Color.Black, 1);

            // selection
            if(Selected == true)
            {
                backBrush = PaintObjects.GetBrush(back);

                Rectangle r1 = AbsoluteBounds;
                r1.Inflate(-2-_triangleSize.Width, -1);
                r1.Offset(-_triangleSize.Width, 1);
                e.Graphics.FillRectangle(backBrush, r1);
                if(Focused == false)
                    e.Graphics.DrawRectangle(p1, r1);
            }
            else if (Control.Parent is NWLEditor && ((NWLEditor)Control.Parent).CellUnderMouse == this)
            {
                Rectangle r1 = AbsoluteBounds;
                r1.Inflate(-2-_triangleSize.Width, -2);
                r1.Offset(-_triangleSize.Width, 1);
                e.Graphics.FillRectangle(Brushes.LightGray, r1);
            }


            // solid 
            backBrush  = PaintObjects.GetBrush( fore);
            Brush textBrush  = PaintObjects.GetBrush(Color.Black) ;


            Rectangle newRectangle = AbsoluteBounds;
            // The wire line lies at this rectangle's bottom minus half the triangle height; every
            // triangle and the negation circle are centred on it.
            newRectangle.Inflate(-2, -4);

            // A short 3 px stub at the left edge connects the incoming wire to the symbol, using
            // the online pen width.
            e.Graphics.DrawLine(PaintObjects.GetAnyPen(fore, errorwidth), newRectangle.Left-2, 
                newRectangle.Bottom-_triangleSize.Height/2, 
                newRectangle.Left+1, 
                newRectangle.Bottom-_triangleSize.Height/2);
            // The white circle's diameter is the triangle width plus 1, centred on the wire line.
            // The drawing rectangle then moves right past the circle, so the triangles follow it.
            if (_bNegation == true)
            {
                Brush whiteBrush = PaintObjects.GetBrush(Color.White);
                int nWDia = _triangleSize.Width+1;
                e.Graphics.FillEllipse(whiteBrush, newRectangle.Left, 
                    newRectangle.Bottom-_triangleSize.Height/2-nWDia/2,
                    nWDia, nWDia);
                e.Graphics.DrawEllipse(Pens.Black, newRectangle.Left, 
                    newRectangle.Bottom-_triangleSize.Height/2-nWDia/2,
                    nWDia, nWDia);
                newRectangle.X += _triangleSize.Width+2;
                newRectangle.Width -= _triangleSize.Width+2;
            }

            // The left triangle points left, with its tip at the rectangle's left edge. The right
            // one points right, with its base at Right−3·width−1. The text lies between them.
            if(_bReturn == true)
            {
                Point[] points = new Point[3];
                points[0].X = newRectangle.Left;
                points[0].Y = newRectangle.Bottom - _triangleSize.Height/2;

                points[1].X = newRectangle.Left + _triangleSize.Width;
                points[1].Y = newRectangle.Bottom;
                points[2].X = newRectangle.Left + _triangleSize.Width;
                points[2].Y = newRectangle.Bottom - _triangleSize.Height;

                e.Graphics.FillPolygon(backBrush, points);
                e.Graphics.DrawPolygon(p3, points);

                points[0].X = newRectangle.Right - 2*_triangleSize.Width-1;
                points[0].Y = newRectangle.Bottom - _triangleSize.Height/2;

                points[1].X = newRectangle.Right - 3*_triangleSize.Width-1;
                points[1].Y = newRectangle.Bottom;
                points[2].X = newRectangle.Right - 3*_triangleSize.Width-1;
                points[2].Y = newRectangle.Bottom - _triangleSize.Height;

                e.Graphics.FillPolygon(backBrush, points);
                e.Graphics.DrawPolygon(p3, points);

                e.Graphics.DrawString(Text, Font, textBrush,
                    newRectangle.Left+_triangleSize.Width+1,AbsoluteBounds.Top + _ySpace);
            }
            else
            {
                // A single right-pointing triangle, base at the left and tip one triangle width
                // further right, leads into the text cell.
                Point[] points = new Point[3];
                points[0].X = newRectangle.Left + _triangleSize.Width;
                points[0].Y = newRectangle.Bottom - _triangleSize.Height/2;
                points[1].X = newRectangle.Left;
                points[1].Y = newRectangle.Bottom;
                points[2].X = newRectangle.Left;
                points[2].Y = newRectangle.Bottom - _triangleSize.Height;

                e.Graphics.FillPolygon(backBrush, points);
                e.Graphics.DrawPolygon(p3, points);
            }
 

            // change bars in editing view
            Color backchange = Color.Transparent;
            // Only one change state is shown; the first set flag wins in this order: added,
            // inserted, deleted, changed, accepted (gold).
            if(_bAdded)
                backchange = Adapter.ColorAdded;
            else if(_bInserted)
                backchange = Adapter.ColorInserted;
            else if(_bDeleted)
                backchange = Adapter.ColorDeleted;
            else if(_bChanged)
                backchange = Adapter.ColorChanged;
            else if(_bAccepted)
                backchange = Color.Gold;
            if(backchange != Color.Transparent)
            {
                Rectangle r1 = AbsoluteBounds;
                r1.Inflate(-_triangleSize.Width, -1);
                r1.Offset(-_triangleSize.Width, 1);
                e.Graphics.DrawRectangle( PaintObjects.GetThickPen(backchange), r1);
            }

            if (Focused == true)
            {
                Rectangle r1 = AbsoluteBounds;
                r1.Inflate(-1-_triangleSize.Width, -1);
                r1.Offset(-_triangleSize.Width, 1);
                ControlPaint.DrawFocusRectangle(e.Graphics, r1, fore, back);
            }

            // paint drop operations
            NWLNetworkCell networkCell = TopLevelParent as NWLNetworkCell;
            Debug.Assert(networkCell != null);
            if(networkCell.DropObject != null)
                PaintDropPositions(e, networkCell.DropObject, networkCell.DropPoint);
        }
       #region IHasOnlineValue
        /// <summary>
        /// The Online value
        /// </summary>
        public INWLOnlineValue Online
        {
            get { return _online; }
            set { _online = value; }
        }
        #endregion

        #region INWLDropCell

        /// <summary>
        /// Only the Up position exists. It is returned when the object is accepted there and the
        /// point falls inside the corner marker; every other case, including a null object, gives
        /// Pos.None.
        /// </summary>
        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            if(objectToDrop == null)
                return Pos.None;

            Rectangle r;
            if(AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
                return Pos.Up;

            return Pos.None;

        }

        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                if (o is IToolBoxItem)
                {
                    IToolBoxItem item = o as IToolBoxItem;
                    // These six toolbox items are accepted at any position.
                    if (item == NWLToolBoxItem.Assignment || item == NWLToolBoxItem.Coil || item == NWLToolBoxItem.CoilSet ||
                        item == NWLToolBoxItem.CoilReset || item == NWLToolBoxItem.Return || item == NWLToolBoxItem.Jump)
                        return true;
                }
                else if (o is IBoxTree)
                {
                    IBoxTree tree = o as IBoxTree;
                  if(tree is IBoxTreeOperand)
                    {
                        IBoxTreeOperand operand = tree as IBoxTreeOperand;
                        // Operand trees are accepted only at Up, and only when the operand type is
                        // BOOL, compared case-insensitively.
                        if(pos == Pos.Up &&
                            operand != null && string.Compare(operand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                            return true;
                    }
                }
                else if (o is IOperand && pos == Pos.Up)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Always None, and assignments are ignored, so this cell never hides an insertion point.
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
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            Rectangle r;
            // draw the marker at the upper right corner of the op box
            if(AcceptDropAt(dropObj, Pos.Up))
            {
                bool bContains = Contains(Pos.Up, dropPoint, out r);
                // The marker is an upward triangle inside the corner square. Example:
                // TriangleSize.Height 10 gives a 6 px square and n=2, so the base is 4 px with the
                // apex 4 px up. While hovered, n becomes 3 and the base starts 1 px further left,
                // giving a larger green triangle.
                int n = r.Width/2-1;
                if(bContains == true)
                    n += 1;
                Point[] points = new Point[3];
                points[0].X = r.Left;
                if(bContains == true)
                    points[0].X -= 1;
                points[0].Y = r.Bottom;
                points[1].X = points[0].X + n;
                points[1].Y = points[0].Y - 2*n;
                points[2].X = points[1].X + n;
                points[2].Y = points[0].Y;
                Brush brush = Brushes.LightGray;
                if(bContains == true)
                {
                    brush = Brushes.LightGreen;
                    n -= 1;
                }
                e.Graphics.FillPolygon(brush, points);
                e.Graphics.DrawPolygon(Pens.Black, points);
            }
        }
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            if(position == Pos.Up)
            {
                // The marker square's side is 2·(height/4+1), anchored at the top-right corner.
                // Any position other than Up yields an empty rectangle and false.
                int y = TriangleSize.Height/4 + 1;
                r = new Rectangle(AbsoluteBounds.Right - 2*y, AbsoluteBounds.Top, 2*y, 2*y);
             }
             else
             {
                 r = new Rectangle();
                 return false;
             }

            return r.Contains(p);
        }
        #endregion
        #region INWLDragCell
        public bool CanBeginDrag(Point p)
        {
            // A drag may start from any point inside the cell's absolute bounds.
            return AbsoluteBounds.Contains(p);
            
        }
        #endregion
        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer (e);
            // The marks are drawn above the cell layer so they overlay the element: DeletedBefore
            // sits half a triangle above the top-left corner, DeletedAfter half a triangle below
            // the bottom-left corner.
            if (DeletedBefore)
                DrawDeleteMark(e.Graphics, new Point(AbsoluteBounds.Left - 3,AbsoluteBounds.Top - TriangleSize.Height/2));
            if (DeletedAfter)
                DrawDeleteMark(e.Graphics,new Point(AbsoluteBounds.Left - 3,AbsoluteBounds.Bottom + TriangleSize.Height/2));
        }

        private void DrawDeleteMark(Graphics g, Point p)
        {
            Pen p1 = PaintObjects.GetThickPen(NWLOptions.Deleted);
            // The square is one triangle width on each side, grown by 2 px on every side, outlined
            // with the thick pen and crossed with the thin one.
            Rectangle r = new Rectangle(p,new Size(TriangleSize.Width,TriangleSize.Width));
            r.Inflate(2,2);
            g.DrawRectangle(p1,r);
            p1 = PaintObjects.GetPen(NWLOptions.Deleted);
            g.DrawLine(p1,r.Left,r.Top,r.Right,r.Bottom);
            g.DrawLine(p1,r.Right,r.Top,r.Left,r.Bottom);
        }
    }
}
