/*
 * Draws a square symbol centred in the cell and decides which dragged objects may be dropped
 * beside it. With Coil set the symbol is two bracket-shaped polygons, otherwise two narrow
 * vertical bars. OnPaintCellLayer draws the symbol and its connection lines, colouring them from
 * the attached online value, selection and focus. When the top-level GfxNetworkCell holds a
 * DropObject it also calls PaintDropPositions, which draws a marker wherever AcceptDropAt allows a
 * drop and uses Contains for the marker boxes. GetDropPosition runs the same AcceptDropAt and
 * Contains pair in the fixed order Left, Right, Up, Down, so the hit areas match the painted
 * markers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class GfxContactCell : BaseNWLCell, IOnlineValue, INWLDragCell, INWLDropCell
	{
		/// <summary>
		/// Switches both the painted shape and the drop rules between the coil and contact forms.
		/// </summary>
		bool m_bCoil;
		bool m_bAllowSplit;
		bool m_bNoDropBoxes;
		/// <summary>
		/// Zero means no modifier character is drawn.
		/// </summary>
		char m_cModifier;
		/// <summary>
		/// Flags that hide the Left or Right marker in PaintDropPositions; GetDropPosition does not
		/// read them, so a hidden side can still be hit.
		/// </summary>
		Pos _HiddenInsertion;
		/// <summary>
		/// When null, no flow box is drawn and both lines stay thin and in the default colour.
		/// </summary>
		INWLOnlineValue m_onlineValue;

		/// <summary>
		/// Supplies the back and fore colours of the flow box in the FlowReached state, read by
		/// casting to Color, so it must be set with Color values before such a paint.
		/// </summary>
		Controls.Controls.GfxCellAttributes m_attrsFlow;

		#region GfxCell-Overrides
		/// <summary>
		/// Uses local coordinates with origin 0,0, while painting uses AbsoluteBounds.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}

		/// <summary>
		/// Returns the current size, so layout keeps whatever size the cell already has.
		/// </summary>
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
				return true;
			}
		}

		public Controls.Controls.GfxCellAttributes AttributesFlow
		{
			get
			{
				return m_attrsFlow;
			}
			set
			{
				m_attrsFlow = value;
			}
		}
		#endregion GfxCell-Overrides

		#region Painting
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);

            Color cBack = this.Selected ? Color.FromArgb(247, 226, 234) : this.BackColor;

			Color cTrans = Color.Transparent;
			// A transparent background falls back to ForeColor for outlines; otherwise outlines
			// use a darker shade of the background.
			Color cFore = cBack == Color.Transparent ? this.ForeColor : ControlPaint.Dark(cBack);
			Brush bkgBrush = PaintObjects.GetBrush(cBack);
			Pen pen = PaintObjects.GetPen(cFore);
			// Builds a square as tall as the cell, centred horizontally and shrunk by 1 on each
			// side: bounds (0,0,60,20) give X=(0+60-20)/2=20, then (20,0,20,20), then
			// (21,1,18,18).
			Rectangle rBorder = AbsoluteBounds;
			rBorder.X = (rBorder.Left + rBorder.Right - rBorder.Height) / 2;
			rBorder.Width = rBorder.Height;
			rBorder.Inflate(-1, -1);
			Rectangle rOutline = rBorder;
			// The selection fill is the square grown by 3 plus one extra pixel, e.g. (21,1,18,18)
			// becomes (18,-2,25,25).
			rOutline.Inflate(3, 3);
            rOutline.Width += 1;
            rOutline.Height += 1;
			if (this.Selected)
			{
				e.Graphics.FillRectangle(bkgBrush, rOutline);
			}

			// The flow box reaches 4 px around the symbol; in states other than FlowNotReached and
			// FlowReached, both colours stay Transparent and nothing is visible.
			if (m_onlineValue != null)
			{
				Color cb = Color.Transparent;
				Color cf = Color.Transparent;
				if (m_onlineValue.FlowState == FlowControlState.FlowNotReached)
				{
					cb = ControlPaint.Light(Color.LightGray);
					cf = ControlPaint.Dark(cb);
				}
				else
					if (m_onlineValue.FlowState == FlowControlState.FlowReached)
				{
					cb = (Color)m_attrsFlow[Controls.Controls.StandardCellAttributes.BACK_COLOR];
					cf = (Color)m_attrsFlow[Controls.Controls.StandardCellAttributes.FORE_COLOR];
				}
				Rectangle rFlow = rBorder;
				rFlow.Inflate(4, 4);
				e.Graphics.FillRectangle(PaintObjects.GetBrush(cb), rFlow);
				e.Graphics.DrawRectangle(PaintObjects.GetPen(cf), rFlow);
			}

			if (m_bCoil)
			{
				// Left bracket: the outer edge runs at Left and the inner edge at Left+3 to
				// Left+5, with the straight middle spanning half the height. For (21,1,18,18) the
				// middle Y values are (1+19-9)/2=5 and (1+19+9)/2=14. The whole shape is then
				// moved 1 px left.
				Point[] pts = new Point[8];
				pts[0].X = rBorder.Left + 2; pts[0].Y = rBorder.Top;
				pts[1].X = rBorder.Left; pts[1].Y = (rBorder.Top + rBorder.Bottom - rBorder.Height / 2) / 2;
				pts[2].X = rBorder.Left; pts[2].Y = (rBorder.Top + rBorder.Bottom + rBorder.Height / 2) / 2;
				pts[3].X = rBorder.Left + 2; pts[3].Y = rBorder.Bottom;
				pts[4].X = rBorder.Left + 5; pts[4].Y = rBorder.Bottom;
				pts[5].X = rBorder.Left + 3; pts[5].Y = (rBorder.Top + rBorder.Bottom + rBorder.Height / 2) / 2;
				pts[6].X = rBorder.Left + 3; pts[6].Y = (rBorder.Top + rBorder.Bottom - rBorder.Height / 2) / 2;
				pts[7].X = rBorder.Left + 5; pts[7].Y = rBorder.Top;

                for (int i = 0; i < 8; i++)
                    pts[i].X -= 1;

				e.Graphics.FillPolygon(bkgBrush, pts);
				e.Graphics.DrawPolygon(pen, pts);

				// Mirror image on the right edge, moved 1 px right.
				pts[0].X = rBorder.Right - 2; pts[0].Y = rBorder.Top;
				pts[1].X = rBorder.Right; pts[1].Y = (rBorder.Top + rBorder.Bottom - rBorder.Height / 2) / 2;
				pts[2].X = rBorder.Right; pts[2].Y = (rBorder.Top + rBorder.Bottom + rBorder.Height / 2) / 2;
				pts[3].X = rBorder.Right - 2; pts[3].Y = rBorder.Bottom;
				pts[4].X = rBorder.Right - 5; pts[4].Y = rBorder.Bottom;
				pts[5].X = rBorder.Right - 3; pts[5].Y = (rBorder.Top + rBorder.Bottom + rBorder.Height / 2) / 2;
				pts[6].X = rBorder.Right - 3; pts[6].Y = (rBorder.Top + rBorder.Bottom - rBorder.Height / 2) / 2;
				pts[7].X = rBorder.Right - 5; pts[7].Y = rBorder.Top;

                for (int i = 0; i < 8; i++)
                    pts[i].X += 1;

				e.Graphics.FillPolygon(bkgBrush, pts);
				e.Graphics.DrawPolygon(pen, pts);
			}
			else
			{
				// Contact form: a 3 px wide bar at each edge of the square.
				e.Graphics.FillRectangle(bkgBrush, rBorder.Left - 1, rBorder.Top, 3, rBorder.Height);
				e.Graphics.DrawRectangle(pen, rBorder.Left - 1, rBorder.Top, 3, rBorder.Height);

				e.Graphics.FillRectangle(bkgBrush, rBorder.Right - 2, rBorder.Top, 3, rBorder.Height);
				e.Graphics.DrawRectangle(pen, rBorder.Right - 2, rBorder.Top, 3, rBorder.Height);
			}

			if (this.Focused)
			{
				Rectangle rFocus = rBorder;
				rFocus.Inflate(3, 3);
                rFocus.Width += 1;
                rFocus.Height += 1;
				ControlPaint.DrawFocusRectangle(e.Graphics, rFocus, cFore, cBack);
			}

			//////////
			// letzte Verbindung zeichnen

			int yLine = (AbsoluteBounds.Top + AbsoluteBounds.Bottom) / 2;
			// Lines default to black and width 1, or to ForeColor when the background is
			// transparent.
			Color cLeftLine = Color.Black;
			Color cRightLine = Color.Black;
			Color cModifier = Color.Black;
            int wLeftLine = 1, wRightLine = 1;
			if (this.BackColor == System.Drawing.Color.Transparent)
			{
				cLeftLine = this.ForeColor;
				cRightLine = this.ForeColor;
				cModifier = this.ForeColor;
			}

			// Only a calculated value on a contact colours both lines: the right line from its
			// output or wired-or, the left line from input 0.
			NWLCalculatedOnlineValue calcOnlVal = m_onlineValue as NWLCalculatedOnlineValue;
			if (!m_bCoil && calcOnlVal != null)
			{
				#region Set right left line
				if (calcOnlVal.Valid)
				{
					wRightLine = 3;

					// A valid wired-or takes precedence over the cell's own value for the right
					// line.
					if (calcOnlVal.WiredOr != null && calcOnlVal.WiredOr.Valid)
					{
						uint? uorValue = calcOnlVal.WiredOr.Value;
						if (uorValue != null)
						{
							if (calcOnlVal.WiredOr.FlowState == FlowControlState.FlowNotReached)
							{
								cRightLine = Color.Gray;
							}
							else
							{
								// Nonzero gives blue, zero gives black; FlowNotReached and a null
								// value both give gray.
								if (uorValue != 0 || uorValue == null)
									cRightLine = Color.Blue;
								else
									cRightLine = Color.Black;
							}
						}
						else
						{
							cRightLine = Color.Gray;
						}
					}
					else
					{
						uint? value = calcOnlVal.Value;
						if (value != null)
						{
							if (m_onlineValue.FlowState == FlowControlState.FlowNotReached)
							{
								cRightLine = Color.Gray;
							}
							else
							{
								if (value != 0 || value == null)
									cRightLine = Color.Blue;
								else
									cRightLine = Color.Black;
							}
						}
						else
						{
							cRightLine = Color.Gray;
						}
					}
				}
				#endregion

				#region Set Left line
				// An invalid or missing input leaves the left line thin and in the default colour;
				// only a non-null value thickens it.
				INWLOnlineValue leftVal = calcOnlVal.GetInput(0);
				if (leftVal != null && leftVal.Valid == true)
				{
					uint? value = leftVal.Value;
					if (value != null)
					{
						wLeftLine = 3;
						if (leftVal.FlowState == FlowControlState.FlowNotReached)
						{
							cLeftLine = Color.Gray;
						}
						else
						{
							if (value != 0 || value == null)
								cLeftLine = Color.Blue;
							else
								cLeftLine = Color.Black;
						}
					}
					else
					{
						cLeftLine = Color.Gray;
					}
				}
				#endregion
			}
			else if (m_bCoil && m_onlineValue != null && m_onlineValue.Valid)
			{
				uint? value = m_onlineValue.Value;
				if (value != null)
				{
					wLeftLine = 3;
					if (m_onlineValue.FlowState == FlowControlState.FlowNotReached)
					{
						cLeftLine = Color.Gray;
					}
					else if (m_onlineValue.FlowState == FlowControlState.FlowReached || m_onlineValue.FlowState == FlowControlState.Monitored)
					{
						if (value != 0 || value == null)
							cLeftLine = Color.Blue;
						else
							cLeftLine = Color.Black;
					}
				}
				else
				{
					cLeftLine = Color.Gray;
				}
			}

			#region Paint Lines
			Pen pLeft = PaintObjects.GetAnyPen(cLeftLine, wLeftLine);
			Pen pRight = PaintObjects.GetAnyPen(cRightLine, wRightLine);

			// The left line starts 1 px inside the cell, or 1 px outside it for a thick coil line,
			// and stops 1 px before the square.
			e.Graphics.DrawLine(pLeft, (this.AbsoluteBounds.Left + ((wLeftLine == 3 && m_bCoil) ? -1 : 1)), yLine, rBorder.Left - 1, yLine);

			// Only contacts get a right line; it runs past the cell's right edge by its own width.
			if (!m_bCoil)
				e.Graphics.DrawLine(pRight, rBorder.Right + 1, yLine, this.AbsoluteBounds.Right + wRightLine, yLine);
			#endregion

			//////////
			// Modifier zeichnen
			if (m_cModifier != 0)
			{
				// Shrinks the square by the measured size of "R" and draws the character at the
				// centre of what is left. If "R" measures 10x14, (21,1,18,18) becomes (21,1,8,4)
				// and the text origin is ((21+29+1)/2, (1+5+1)/2) = (25,3).
				Size szMods = e.Graphics.MeasureString("R", Font).ToSize();
				rBorder.Width -= szMods.Width;
				rBorder.Height -= szMods.Height;
				Point pt = new Point((rBorder.Left + rBorder.Right + 1) / 2, (rBorder.Top + rBorder.Bottom + 1) / 2);
				using (Brush b = new SolidBrush(cModifier))
					e.Graphics.DrawString(m_cModifier.ToString(), Font, b, pt);
			}

            //////////////////////////////////////////////////////////
			//////////
			// Drop-Position-Wegweiser

			GfxNetworkCell prNW = this.TopLevelParent as GfxNetworkCell;
			// Outside debug builds a parent of another type makes the next line throw a
			// NullReferenceException.
			Debug.Assert(prNW != null);

			if (prNW.DropObject != null)
			{
				PaintDropPositions(e, prNW.DropObject, prNW.DropPoint);
			}
		}

		#endregion Painting

		public bool Coil
		{
			get
			{
				return m_bCoil;
			}
			set
			{
				m_bCoil = value;
			}
		}

		public bool NoDropBoxes
		{
			get
			{
				return m_bNoDropBoxes;
			}
			set
			{
				m_bNoDropBoxes = value;
			}
		}

		public char Modifier
		{
			get
			{
				return m_cModifier;
			}
			set
			{
				m_cModifier = value;
			}
		}

		#region INWLDropCell Members

		/// <summary>
		/// Coils accept only Up drops of coil items, operands and operand trees. Contacts take
		/// contacts and boxes at Left or Right, parallel contacts at Up or Down, and branches at
		/// Right when AllowSplit is set and the network is writable. Pos is tested as flags, so
		/// combined values can match. A null object or any other type returns false.
		/// </summary>
		public bool AcceptDropAt(object o, Pos pos)
		{
			if (o != null)
			{
				if (o is IToolBoxItem)
				{
					// Toolbox items that are not NWLToolBoxItem are never accepted.
					NWLToolBoxItem tbi = o as NWLToolBoxItem;
					if (tbi == null)
					{
						return false;
					}

					if ((pos & (Pos.Left | Pos.Right)) > 0 && !Coil)
					{
						if (tbi == NWLToolBoxItem.Contact
							|| tbi == NWLToolBoxItem.ContactNegated
							|| (tbi.IsBox && !m_bNoDropBoxes))
							return true;
					}
					if ((pos & (Pos.Up | Pos.Down)) > 0 && !Coil)
					{
						if (tbi == NWLToolBoxItem.ContactParallel
							|| tbi == NWLToolBoxItem.ContactParallelNegated)
							return true;
					}

					if (pos == Pos.Up && Coil)
					{
						if (tbi == NWLToolBoxItem.Coil
							|| tbi == NWLToolBoxItem.CoilSet
							|| tbi == NWLToolBoxItem.CoilReset)
							return true;
					}

					// Reaches TopLevelParent only when AllowSplit is set; a parent that is not a
					// GfxNetworkCell then throws.
					if (pos == Pos.Right
						&& (tbi == NWLToolBoxItem.Branch || tbi == NWLToolBoxItem.LDBranch)
						&& AllowSplit
						&& !(TopLevelParent as GfxNetworkCell).ReadOnly)
					{
						return true;
					}
				}
				else
					if (o is IBoxTree)
					{
						IBoxTree tree = o as IBoxTree;
						if (tree is IBoxTreeOperand)
						{
							IBoxTreeOperand to = tree as IBoxTreeOperand;
							// A BOOL operand is accepted on a contact at any pos, including values
							// other than the four sides.
							if (!Coil && to != null
									&& String.Compare(to.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
								return true;
							if (pos == Pos.Up)
								return true;
							if (pos == Pos.Down && !Coil)
								return true;
						}
						// Not an else branch: a tree that is also a box is checked here too.
						IBoxTreeBox4 box = tree as IBoxTreeBox4;
						if (box != null)
						{
							// Ordinary boxes are also blocked by NoDropBoxes; other boxes only
							// need a contact.
							if ((pos & (Pos.Left | Pos.Right)) > 0 && box.Ordinary && !Coil && !m_bNoDropBoxes)
								return true;
							else
								if ((pos & (Pos.Left | Pos.Right)) > 0 && !box.Ordinary && !Coil)
									return true;
						}
					}
					else
						if (o is IOperand)
						{
							IOperand op = o as IOperand;
							if (pos == Pos.Up && Coil)
								return true;
							// On a contact, any operand without the Jump or Return flag is
							// accepted at every position.
							if (!Coil && !op.Flags.Jump && !op.Flags.Return)
							{
								return true;
							}
						}
			}
			return false;
		}

        /// <summary>
        /// Erstellt im rechten bzw. linken Kasten einen kleinen Rahmen als zwangszufügende Kontakt Position.
        /// </summary>
        /// <param name="position">Position(Left, Right, Up oder Down) des Kastens</param>
        /// <param name="p">Aktueller Cursor</param>
        /// <param name="r">Rechteck </param>
        public bool Contains(Pos position, Point p, out Rectangle r)
		{
			// For a 60x20 cell at 0,0: height=10 and width=4, so Left is (20,6,8,8) and Right is
			// (36,6,8,8). Up and Down use width=3, giving (50,0,6,6) and (50,14,6,6).
			int height = this.AbsoluteBounds.Height / 2;
			int width = height / 4 + 2;

			switch (position)
			{
				case Pos.Left:
                    r = new Rectangle(this.AbsoluteBounds.Left + 2 * height, (this.AbsoluteBounds.Top + this.AbsoluteBounds.Bottom) / 2 - width, 2 * width, 2 * width);
					break;
				case Pos.Right:
					r = new Rectangle(this.AbsoluteBounds.Right - 2 * height - width, (this.AbsoluteBounds.Top + this.AbsoluteBounds.Bottom) / 2 - width, 2 * width, 2 * width);
					break;
				case Pos.Up:
					width = height / 4 + 1;
					r = new Rectangle((this.AbsoluteBounds.Right + this.AbsoluteBounds.Left) / 2 + 2 * height, this.AbsoluteBounds.Top, 2 * width, 2 * width);
					break;
				case Pos.Down:
					width = height / 4 + 1;
					r = new Rectangle((this.AbsoluteBounds.Right + this.AbsoluteBounds.Left) / 2 + 2 * height, this.AbsoluteBounds.Bottom - 2 * width, 2 * width, 2 * width);
					break;
				default:
					r = new Rectangle();
					return false;
			}
			return r.Contains(p);
		}

		/// <summary>
		/// Left wins when boxes overlap, because it is tested first; a null object gives Pos.None.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop == null)
				return Pos.None;

			Rectangle r;
			if (AcceptDropAt(objectToDrop, Pos.Left) && Contains(Pos.Left, p, out r))
				return Pos.Left;
			if (AcceptDropAt(objectToDrop, Pos.Right) && Contains(Pos.Right, p, out r))
				return Pos.Right;
			else if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
				return Pos.Up;
			else if (AcceptDropAt(objectToDrop, Pos.Down) && Contains(Pos.Down, p, out r))
				return Pos.Down;

			return Pos.None;
		}

		public Pos HiddenInsertion
		{
			get
			{
				return _HiddenInsertion;
			}
			set
			{
				_HiddenInsertion = value;
			}
		}

		/// <summary>
		/// Left and Right markers are diamonds filling their Contains box, e.g.
		/// (20,10),(24,6),(28,10),(24,14) for box (20,6,8,8). Up and Down markers are triangles
		/// pointing up or down. The box under dropPoint is drawn light green, 1 px larger and 1 px
		/// further left; the others are light gray. _HiddenInsertion suppresses only Left and
		/// Right.
		/// </summary>
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			int height = this.AbsoluteBounds.Height / 2;
			int zeigw = height / 4 + 2;

			if (AcceptDropAt(dropObj, Pos.Left) && ((_HiddenInsertion & Pos.Left) == 0))
			{
				bool bContains = Contains(Pos.Left, dropPoint, out Rectangle r);
                if (bContains)
                {
					zeigw++;
				}
				Point[] pnts = new Point[4];
				pnts[0].X = r.Left; if (bContains) pnts[0].X -= 1;
				pnts[0].Y = (AbsoluteBounds.Top + AbsoluteBounds.Bottom) / 2;

				pnts[1].X = pnts[0].X + zeigw; pnts[1].Y = pnts[0].Y - zeigw;
				pnts[2].X = pnts[1].X + zeigw; pnts[2].Y = pnts[0].Y;
				pnts[3].X = pnts[1].X; pnts[3].Y = pnts[0].Y + zeigw;
				Brush b = Brushes.LightGray;
				// Undoes the earlier increment so the next marker starts from the base size.
				if (bContains) { b = Brushes.LightGreen; zeigw--; }
				e.Graphics.FillPolygon(b, pnts);
				e.Graphics.DrawPolygon(Pens.Black, pnts);
			}

			if (AcceptDropAt(dropObj, Pos.Right) && ((_HiddenInsertion & Pos.Right) == 0))
			{
                bool bContains = Contains(Pos.Right, dropPoint, out Rectangle r);
                if (bContains)
                {
					zeigw++;
				}
				Point[] pnts = new Point[4];
				pnts[0].X = r.Left; if (bContains) pnts[0].X -= 1;
				pnts[0].Y = (AbsoluteBounds.Top + AbsoluteBounds.Bottom) / 2;

				pnts[1].X = pnts[0].X + zeigw; pnts[1].Y = pnts[0].Y - zeigw;
				pnts[2].X = pnts[1].X + zeigw; pnts[2].Y = pnts[0].Y;
				pnts[3].X = pnts[1].X; pnts[3].Y = pnts[0].Y + zeigw;
				Brush b = Brushes.LightGray;
				if (bContains) { b = Brushes.LightGreen; zeigw--; }
				e.Graphics.FillPolygon(b, pnts);
				e.Graphics.DrawPolygon(Pens.Black, pnts);
			}
            // Matches the smaller width that Contains uses for Up and Down.
            zeigw = height / 4 + 1;
			if (AcceptDropAt(dropObj, Pos.Up))
			{
                bool bContains = Contains(Pos.Up, dropPoint, out Rectangle r);
                if (bContains)
                {
					zeigw++;
				}
				Point[] pnts = new Point[3];
				pnts[0].X = r.Left; if (bContains) pnts[0].X -= 1;
				pnts[0].Y = r.Bottom;
				pnts[1].X = pnts[0].X + zeigw; pnts[1].Y = pnts[0].Y - 2 * zeigw;
				pnts[2].X = pnts[1].X + zeigw; pnts[2].Y = pnts[0].Y;
				Brush b = Brushes.LightGray;
				if (bContains) { b = Brushes.LightGreen; zeigw--; }
				e.Graphics.FillPolygon(b, pnts);
				e.Graphics.DrawPolygon(Pens.Black, pnts);
			}
			if (AcceptDropAt(dropObj, Pos.Down))
			{
                bool bContains = Contains(Pos.Down, dropPoint, out Rectangle r);
                if (bContains)
                {
					zeigw++;
				}
				Point[] pnts = new Point[3];
				pnts[0].X = r.Left; if (bContains) pnts[0].X -= 1;
				pnts[0].Y = r.Top;
				pnts[1].X = pnts[0].X + zeigw; pnts[1].Y = pnts[0].Y + 2 * zeigw;
				pnts[2].X = pnts[1].X + zeigw; pnts[2].Y = pnts[0].Y;
				Brush b = Brushes.LightGray;
				if (bContains) { b = Brushes.LightGreen; zeigw--; }
				e.Graphics.FillPolygon(b, pnts);
				e.Graphics.DrawPolygon(Pens.Black, pnts);
			}
		}

		#endregion

		#region INWLDragCell Members

		/// <summary>
		/// The grab area is the painted square grown by 4 instead of shrunk by 1: a 60x20 cell
		/// gives (16,-4,28,28).
		/// </summary>
		public bool CanBeginDrag(System.Drawing.Point p)
		{
			Rectangle r = this.AbsoluteBounds;
			r.X = (r.Left + r.Right - r.Height) / 2;
			r.Width = r.Height;
			r.Inflate(4, 4);
			return r.Contains(p);
		}

		#endregion

		#region IOnlineValue Members

		/// <summary>
		/// Assigning an NWLCalculatedOnlineValue is what enables the left and right line colouring
		/// on contacts.
		/// </summary>
		public INWLOnlineValue OnlineValue
		{
			get
			{
				return m_onlineValue;
			}
			set
			{
				m_onlineValue = value;
			}
		}

		#endregion

		/// <summary>
		/// Read only for branch drops at Right.
		/// </summary>
		public bool AllowSplit
		{
			get
			{
				return m_bAllowSplit;
			}
			set
			{
				m_bAllowSplit = value;
			}
		}
	}
}
