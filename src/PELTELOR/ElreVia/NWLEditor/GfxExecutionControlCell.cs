/*
 * A selectable, fixed-size network element. Constructed with true, it is a return marker that
 * draws its own Text. Otherwise it owns a child text cell. GetPreferredSize adds room for the
 * triangle markers, an optional negation circle and the vertical offset _ySpace. OnPaintCellLayer
 * paints in layers: selection or hover background, online-coloured connection stub, negation
 * circle, triangles and text, modification frame and focus rectangle. Finally, while the enclosing
 * network cell holds a drop object, it draws a drop marker through PaintDropPositions. Drops are
 * only considered at Pos.Up, a small square at the top-right corner computed by Contains.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Diagnostics;

    using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.ToolBox;
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.OnlineExpressionInterpreter;
    
    public class GfxExecutionControlCell : BaseNWLCell, IOnlineValue, INWLDragCell, INWLDropCell, IModificationCell
    {
        /// <summary>
        /// Online value used for colouring in OnPaintCellLayer; it stays null until assigned
        /// through OnlineValue, and then the normal colours and a 1-pixel line are used.
        /// </summary>
        private INWLOnlineValue _onlineValue;
        /// <summary>
        /// Only created when _bReturn is false; for the return variant it stays null and
        /// GetTextCell returns null.
        /// </summary>
        private GfxNWLTextCell _textCell;
        private bool _bReturn;
        /// <summary>
        /// Size of each triangle marker; it defaults to 0x0, so it must be set before measuring or
        /// painting or the markers and margins collapse to nothing.
        /// </summary>
        private Size _triangleSize;
        private bool _bNegation;
        /// <summary>
        /// Offset from the cell top, used by DisplayRectangle, GetPreferredSize and the return text
        /// position.
        /// </summary>
        private int _ySpace;

        /// <summary>
        /// Painting gives these flags priority in the order Added, Deleted, Changed, Accepted.
        /// DeletedAfter, DeletedBefore and Inserted are stored but not drawn by this class.
        /// </summary>
        private bool _bAdded;
        private bool _bDeleted;
        private bool _bChanged;
        private bool _bAccepted;
        private bool _bDeletedAfter;
        private bool _bDeletedBefore;

        public GfxExecutionControlCell(bool bReturn)
            : base()
        {
            _bReturn = bReturn;
            
            // Adding the text cell to Cells makes it a child of this cell, and GetPreferredSize
            // measures it.
            if (!bReturn)
            {
                _textCell = new GfxNWLTextCell();
                Cells.Add(_textCell);
            }

        }

        internal GfxNWLTextCell GetTextCell()
        {
            return _textCell;
        }

        public bool Return
        {
            get
            {
                return _bReturn;
            }
        }

        public bool Negation
        {
            get
            {
                return _bNegation;
            }
            set
            {
                _bNegation = value;
            }
        }

        public int VerticalSpace
        {
            get
            {
                return _ySpace;
            }
            set
            {
                _ySpace = value;
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                // Leaves 2 pixels on the left and starts 2 above _ySpace: width 40, height 30 and
                // _ySpace 10 give (2, 8, 38, 20).
                return new Rectangle(2, _ySpace - 2, Width - 2, Height - _ySpace);
            }
        }
        /// <summary>
        /// Return variant example, with text 30x13, triangle 6x10 and _ySpace 4: width is 30 +
        /// 2*(6+4) = 50 and height is 13 + 4 + 4 = 21. Negation adds one more triangle width,
        /// giving 56.
        /// </summary>
        public override Size GetPreferredSize(Graphics measurementGraphics)
        {
            if (measurementGraphics == null)
                throw new ArgumentNullException("measurementGraphics");

            Size sizeText;
            if(_bReturn)
            {
                sizeText = measurementGraphics.MeasureString(Text, Font).ToSize();
                sizeText.Width += 2 * (_triangleSize.Width + 4);
                sizeText.Height += _ySpace + 4;
            }
            else
            {
                 // Example with child text 8x13, triangle 6x10 and _ySpace 4: width is max(8, 12)
                 // + 10 = 22 and height is max(13, 10) + 6 = 19.
                 sizeText = _textCell.GetPreferredSize(measurementGraphics);
                sizeText.Width = Math.Max(sizeText.Width, this.TriangleSize.Width * 2);
                sizeText.Height = Math.Max(sizeText.Height, this.TriangleSize.Height);
                sizeText.Width += _triangleSize.Width + 4;
                sizeText.Height += _ySpace + 2;

            }

            if(_bNegation)
            {
                sizeText.Width += _triangleSize.Width;
            }
            return sizeText;
        }

        public Size TriangleSize
        {
            get
            {
                return _triangleSize;
            }
            set
            {
                _triangleSize = value;
            }
        }

        #region GfxCell Members

        /// <summary>
        /// Returns the size already assigned rather than measuring again; measuring is done by
        /// GetPreferredSize.
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                return Size;
            }
        }

        /// <summary>
        /// The user can select this element but cannot move or resize it.
        /// </summary>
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
                return true;
            }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // When selected, the fixed pink background is used together with a darkened version of
            // it as foreground; otherwise the cell's own colours apply.
            Color backColor = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
            Color foreColor = Selected ? ControlPaint.Dark(backColor) : ForeColor;

            Brush brush;
            int width = 1;                // Breite der Verbindungslinien 
            // A known online value widens the lines to 3 pixels and draws black for 0 and blue
            // otherwise, swapped when negated. A valid value that is null draws grey. With no
            // online value or an invalid one, the width stays 1 and the normal foreground is kept.
            if(_onlineValue != null && _onlineValue.Valid)
            {
                uint? val = _onlineValue.Value;
                if (val != null)
                {
                    width = 3;
                    if (val.Value == 0 && val != null)    
                    {
                        foreColor = Color.Black;
                        if(_bNegation)
                        {
                            foreColor = Color.Blue;
                        }
                    }
                    else
                        {
                        foreColor = Color.Blue;
                        if(_bNegation)
                        {
                            foreColor = Color.Black;
                        }
                    }
                }
                else // color for undefined must be set here since checking inside the canvas is quite difficult, the entire function isn't called therefor
                 foreColor = Color.Gray;
            }

            Pen dashedPen, pen;
            // dashedPen carries the online line width and frames an unfocused selection; pen is
            // always 1 pixel wide and outlines the triangles.
            dashedPen = PaintObjects.GetAnyPen(foreColor, width);
            pen = PaintObjects.GetAnyPen(foreColor, 1);
            PaintObjects.GetAnyPen(Color.Black, 1);

			// Hintergrund
			if (this.Selected)
			{
				// Pen ausgew鄄lt
				brush = PaintObjects.GetBrush(backColor);
				// Example with bounds (0,0,50,20) and triangle width 6: Inflate(-8,-1) gives
				// (8,1,34,18), and Offset(-6,1) gives (2,2,34,18).
				Rectangle rc = this.AbsoluteBounds;
				rc.Inflate(-2-TriangleSize.Width, -1);
                rc.Offset(-TriangleSize.Width, 1);
				e.Graphics.FillRectangle(brush, rc);

				if (!this.Focused)
                    e.Graphics.DrawRectangle(dashedPen, rc);			// zus鄄tzlich Zeichnen, falls fokus auf anderen Zelle
			}
			else
			{
                // The hover highlight applies only when not selected, and only when the parent
                // control is an NWLEditor whose CellUnderMouse is this cell.
                NWLEditor editor = this.Control.Parent as NWLEditor;
                if (editor != null && editor.CellUnderMouse == this)
                {
                    Rectangle rc = this.AbsoluteBounds;
                    rc.Inflate(-2 - TriangleSize.Width, -2);
                    rc.Offset(-TriangleSize.Width, 1);
                    e.Graphics.FillRectangle(Brushes.LightGray, rc);
                }
			}

			brush = PaintObjects.GetBrush(foreColor);

            // The markers sit along the bottom of rcText, centred vertically at Bottom -
            // TriangleSize.Height/2, matching the connection stub drawn next.
            Rectangle rcText = AbsoluteBounds;
            rcText.Inflate(-2, -4);
            // shortcut
            e.Graphics.DrawLine(PaintObjects.GetAnyPen(foreColor, width), rcText.Left-2, rcText.Bottom - TriangleSize.Height/2, rcText.Left+1, rcText.Bottom - TriangleSize.Height/2);
            
            // The circle is one pixel wider than a triangle. Moving rcText right by triangle width
            // + 2 makes the triangles start after the circle.
            if(_bNegation)
            {
                Brush bgBrush = PaintObjects.GetBrush(Color.White);
                int t = TriangleSize.Width + 1;
                e.Graphics.FillEllipse(bgBrush, rcText.Left, rcText.Bottom - TriangleSize.Height / 2 - t / 2, t, t);
                e.Graphics.DrawEllipse(Pens.Black, rcText.Left, rcText.Bottom - TriangleSize.Height / 2 - t / 2, t, t);
                rcText.X += TriangleSize.Width + 2;
                rcText.Width -= TriangleSize.Width + 2;
            }

            // The first triangle has its tip at rcText.Left and points left.
            if(_bReturn)
            {
                Point[] p = new Point[3];
                p[0].X = rcText.Left;
                p[0].Y = rcText.Bottom - TriangleSize.Height / 2;
                p[1].X = rcText.Left + TriangleSize.Width;
                p[1].Y = rcText.Bottom;
		        p[2].X = rcText.Left + TriangleSize.Width;
		        p[2].Y = rcText.Bottom - TriangleSize.Height;
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(pen, p);
                // Second triangle pointing the other way, ending 2 triangle widths + 1 before
                // the right edge. The text goes between the two triangles, _ySpace below the top.
                p[0].X = rcText.Right - 2 * TriangleSize.Width - 1;
                p[0].Y = rcText.Bottom - TriangleSize.Height / 2;
                p[1].X = rcText.Right - 3 * TriangleSize.Width - 1;
                p[1].Y = rcText.Bottom;
                p[2].X = rcText.Right - 3 * TriangleSize.Width - 1;
                p[2].Y = rcText.Bottom - TriangleSize.Height;
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(pen, p);
                e.Graphics.DrawString(Text, Font, brush, rcText.Left + TriangleSize.Width + 1, this.AbsoluteBounds.Top + _ySpace);
            }
            else
            {
                // A single triangle with its tip to the right; this variant's text is painted by
                // the child text cell, not here.
                Point[] p = new Point[3];
                p[0].X = rcText.Left + TriangleSize.Width;
                p[0].Y = rcText.Bottom - TriangleSize.Height / 2;
                p[1].X = rcText.Left;
                p[1].Y = rcText.Bottom;
                p[2].X = rcText.Left;
                p[2].Y = rcText.Bottom - TriangleSize.Height;
                e.Graphics.FillPolygon(brush, p);
                e.Graphics.DrawPolygon(pen, p);
            }
			// Only one frame is drawn: for example, a cell that is both Added and Changed shows
			// green.
			Color lineColor = Color.Transparent;
			if (_bAdded) 
				lineColor = Color.Green;
			else if (_bDeleted)
				lineColor = Color.Blue;
			else if (_bChanged)
				lineColor = Color.Red;
			else if (_bAccepted) 
				lineColor = Color.Gold;

			if (lineColor != Color.Transparent)
			{
				Rectangle rectangle = this.AbsoluteBounds;
                rectangle.Inflate(-TriangleSize.Width, -1);
                rectangle.Offset(-TriangleSize.Width, 1);

				e.Graphics.DrawRectangle(PaintObjects.GetThickPen(lineColor), rectangle);
			}


            // Inset one pixel more than the triangle width horizontally and shifted like the
            // selection background.
            if (this.Focused)
			{
				Rectangle rc = this.AbsoluteBounds;
				rc.Inflate(-1-TriangleSize.Width, -1);
                rc.Offset(-TriangleSize.Width, 1);
				ControlPaint.DrawFocusRectangle(e.Graphics, rc, foreColor, backColor);
			}

            // A drop object on the top-level network cell means a drag is in progress; the cell
            // expects that parent to be a GfxNetworkCell.
            GfxNetworkCell networkCell = this.TopLevelParent as GfxNetworkCell;
            Debug.Assert(!(networkCell == null));

            if (networkCell.DropObject != null)
				this.PaintDropPositions(e, networkCell.DropObject, networkCell.DropPoint);
        }
        #endregion

        #region IOnlineValue Members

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

        #region INWLDropCell Members

		/// <summary>
		/// Returns Up only when the object is accepted there and p lies inside the Up square; null
		/// objects and every other case give None.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop == null)
				return Pos.None;

			Rectangle r;
            if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
				return Pos.Up;

			return Pos.None;
		}

        /// <summary>
        /// Toolbox items for assignment, coil, set coil, reset coil, return and jump are accepted
        /// at any position. Box-tree operands are accepted only at Up, only when Tag is a long and
        /// the operand type is BOOL (case-insensitive). Other operands are accepted at Up when Tag
        /// is a long. Anything else, including null, is refused.
        /// </summary>
        public bool AcceptDropAt(object o, Pos pos)
        {
            if(o != null)
            {
                if(o is IToolBoxItem)
                {
                    IToolBoxItem ti = o as IToolBoxItem;
                    if(ti == NWLToolBoxItem.Assignment || ti == NWLToolBoxItem.Coil || ti == NWLToolBoxItem.CoilSet || ti == NWLToolBoxItem.CoilReset || ti == NWLToolBoxItem.Return || ti == NWLToolBoxItem.Jump)
                    {
                        return true;
                    }
                }
                else if(o is IBoxTree)
                {
                    IBoxTree bt = o as IBoxTree;
                    if(bt is IBoxTreeOperand)
                    {
                        IBoxTreeOperand bto = bt as IBoxTreeOperand;
                        if(this.Tag is long)
                        {
                            NWLElementPosition.GetPositionType((long)(this.Tag));
                            if(pos == Pos.Up && bto != null && String.Compare(bto.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if(o is IOperand)
                {
                    if(this.Tag is long)
                    {
                        NWLElementPosition.GetPositionType((long)(this.Tag));
                        if(pos == Pos.Up)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Always reports None, and assigned values are discarded.
		/// </summary>
		public Pos HiddenInsertion
		{
			get
			{
				return Pos.None;
			}
			set
			{
				;
			}
		}


		/// <summary>
		/// The triangle is light grey, or light green and one pixel larger when the drop point is
		/// inside. For example, a 6-pixel square gives r2 = 2, or 3 when hovered. The triangle then
		/// spans 2*r2 horizontally and rises 2*r2 from r.Bottom.
		/// </summary>
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			if (AcceptDropAt(dropObj, Pos.Up))
			{
				Rectangle r;
				bool down = this.Contains(Pos.Up, dropPoint, out r);
				int r2 = r.Width / 2 - 1;
				if (down)
					r2++;

				Point[] points = new Point[3];
				points[0].X = r.Left;
				if (down)
					points[0].X -= 1;
				points[0].Y = r.Bottom;
				points[1].X = points[0].X + r2;
				points[1].Y = points[0].Y - 2 * r2;
				points[2].X = points[1].X + r2;
				points[2].Y = points[0].Y;

                Brush brush = Brushes.LightGray;
				if (down)
				{
                    brush = Brushes.LightGreen;
				}

                e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
		}

		/// <summary>
		/// Up is a 2d by 2d square at the top-right corner, where d = TriangleSize.Height/4 + 1; a
		/// height of 10 gives d = 3 and a 6x6 square. Other positions yield an empty rectangle and
		/// false.
		/// </summary>
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			switch (position)
			{
				case Pos.Up:
					int d = TriangleSize.Height / 4 + 1;

					r = new Rectangle(
						this.AbsoluteBounds.Right - 2 * d,
						this.AbsoluteBounds.Top, 
						2 * d,
						2 * d);

					break;
				default:
					r = new Rectangle();
					return false;
			}

			return r.Contains(p);
		}
		#endregion

        #region INWLDragCell Members

        /// <summary>
        /// A drag may start from any point inside the cell's absolute bounds.
        /// </summary>
        public bool CanBeginDrag(Point p)
        {
            return AbsoluteBounds.Contains(p);
        }

        #endregion

        #region IModificationCell Members

        public bool Added
        {
            get { return _bAdded; }
            set { _bAdded = value; }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }

        public bool Changed
        {
            get { return _bChanged; }
            set { _bChanged = value; }
        }

        public bool Accepted
        {
            get { return _bAccepted; }
            set { _bAccepted = value; }
        }

        public bool DeletedAfter
        {
            get { return _bDeletedAfter; }
            set { _bDeletedAfter = value; }
        }

        public bool DeletedBefore
        {
            get { return _bDeletedBefore; }
            set { _bDeletedBefore = value; }
        }

        public bool Inserted { get; set; }
        #endregion
    }
}
