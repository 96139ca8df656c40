/*
 * Paints one fixed-size connector cell of a network editor grid and decides which toolbox or tree
 * objects may be dropped onto it. The painted cell is a line segment, a set/reset box, an edge
 * triangle or a negation circle, or a deleted/changed/added marker, recoloured by an attached
 * online value. Most behaviour switches are bits packed into one integer behind boolean
 * properties, while edit state and split permissions are plain booleans. While a drag is in
 * progress, OnPaintCellLayer hands the top-level network cell's drop object to PaintDropPositions.
 * PaintDropPositions and GetDropPosition both combine AcceptDropAt, which decides by the position
 * type taken from a long Tag, with Contains, which finds the part of the cell under the pointer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.ComponentModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Layout and interaction overrides pin the cell in place: it reports its current size as
	/// preferred, cannot be moved or resized by the user, and refuses selection while any
	/// edit-state flag is set.
	/// </summary>
	public class GfxConnectorCell : BaseNWLCell, IOnlineValue, INWLDropCell
	{
 		/// <summary>
 		/// Always anchored at the origin with the cell's own size, so it is independent of where
 		/// the cell sits in its parent.
 		/// </summary>
 		public override System.Drawing.Rectangle DisplayRectangle 
		{ 
			get{ return new System.Drawing.Rectangle(0, 0, Width, Height); } 
		}

		public override System.Drawing.Size PreferredSize 
		{
			get { return Size; }
		}

		public override bool UserCanMove
		{
			get { return false; }
		}

		public override bool UserCanResize
		{
			get { return false; }
		}

		public override bool UserCanSelect 
		{ 
			get
			{
				if(_bDeleted || _bAdded || _bChanged)
					return false;
				else
					return true; 
			}
		}

		/// <summary>
		/// Draws in layers, each later one over the earlier: base layer, selection or hover
		/// background, then exactly one variant chosen in the priority Set, Rtrig, Ftrig, Negation,
		/// deleted, changed, added, plain line; then background-coloured rows, the focus rectangle
		/// and finally the drop markers.
		/// </summary>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer (e);
			Color back = this.Selected ? System.Drawing.Color.FromArgb(247, 226, 234) : this.BackColor;
			Color fore = this.Selected ? ControlPaint.Dark(back) : this.ForeColor;
			// Shapes are filled with this colour, so a transparent background still gives
			// white-filled triangles, circles and set boxes.
			Color fillColor = this.BackColor == Color.Transparent ? Color.White : this.BackColor;
			Color trolineColor = this.Selected ? ControlPaint.Dark(back) : this.ForeColor;
			bool leftConn = false;
			// leftConn is true only when Tag is a long whose position type is 0x500000000000L; any
			// other Tag leaves it false.
			if(Tag is long)
				leftConn = NWLElementPosition.GetPositionType((long)Tag) == 0x500000000000L;
			Rectangle rc = AbsoluteBounds;
			// yPos is the vertical centre and offset is half the height; e.g. top 100 and height
			// 20 give yPos 110 and offset 10, used as triangle half-height and circle diameter.
			int yPos = rc.Top + AbsoluteBounds.Height / 2;
			int offset = AbsoluteBounds.Height / 2;
			int width = 1;
			// With a valid online value the line is 3 wide; FlowNotReached greys it, Monitored or
			// FlowReached gives black line and blue second line for value 0, blue and black
			// otherwise; a valid value without a number greys it and keeps width 1. Other flow
			// states keep the selection colours.
			if(_onlineValue != null && _onlineValue.Valid)
			{
				uint? arsValue = _onlineValue.Value;
				if(arsValue.HasValue)
				{
					width = 3;
					if(_onlineValue.FlowState == FlowControlState.FlowNotReached)
					{
						fore = Color.Gray;
						trolineColor = Color.Gray;
					}
					else if(_onlineValue.FlowState == FlowControlState.Monitored || _onlineValue.FlowState == FlowControlState.FlowReached)
					{
						if(arsValue.Value == 0 && arsValue != null)
						{
							fore = Color.Black;
							trolineColor = Color.Blue;
						}
						else
						{
							fore = Color.Blue;
							trolineColor = Color.Black;
						}
					}
				}
				else
					fore = Color.Gray;
			}
			// Only defaultPen carries the online width; the triangles, tick and arrows use the
			// 1-pixel pens so they stay thin.
			Pen defaultPen = PaintObjects.GetAnyPen(fore, width);
			Pen defaultPen1 = PaintObjects.GetAnyPen(fore, 1);
			Pen invertedPen = PaintObjects.GetAnyPen(fore, 1);
			// The outline is skipped when focused because the focus rectangle is drawn over the
			// same inset area later.
			if(Selected)
			{
				Brush backBrush = PaintObjects.GetBrush(back);
				Rectangle rcFill = AbsoluteBounds;
				rcFill.Inflate(-1, -1);
				e.Graphics.FillRectangle(backBrush, rcFill);
				if(!Focused)
					e.Graphics.DrawRectangle(defaultPen, rcFill);
			}
			else if(((Control)base.Control).Parent is NWLEditor && ((NWLEditor)((Control)base.Control).Parent).CellUnderMouse == this)
			{
				Rectangle rc2 = this.AbsoluteBounds;
				e.Graphics.FillRectangle(Brushes.LightGray, rc2);
			}
			// A set box takes priority over every other variant; Negation switches the letter from
			// S to R.
			if(Set)
			{
				Brush fillBrush = PaintObjects.GetBrush(fillColor);
				e.Graphics.FillRectangle(fillBrush, AbsoluteBounds);
				e.Graphics.DrawRectangle(System.Drawing.Pens.Black, AbsoluteBounds);

				Rectangle rc1 = AbsoluteBounds;
				// Moving the text rectangle one pixel right keeps the centred letter clear of the
				// left border.
				rc1.X = rc1.X + 1;
				rc1.Width = rc1.Width - 1;

				StringFormat sf = new StringFormat(StringFormat.GenericDefault);
				sf.Alignment = StringAlignment.Center;

				e.Graphics.DrawString(Negation ? "R" : "S", Font, Brushes.Black, rc1, sf); 
			}
			else if(Rtrig)
			{
				Point[] pt = new Point[3];
				// Rising-edge triangle points right from the left edge; with leftConn it is
				// indented by offset, e.g. left 0, top 0, height 20 gives points (10,20), (10,0),
				// (20,10).
				int indent = leftConn == true ? offset : 1;

				pt[0].X = AbsoluteBounds.Left + indent;				pt[0].Y = yPos + offset;
				pt[1].X = AbsoluteBounds.Left + indent;				pt[1].Y = yPos  - offset;
				pt[2].X = AbsoluteBounds.Left + indent + offset;	pt[2].Y = yPos;

				Brush backBrush = PaintObjects.GetBrush(fillColor);

				e.Graphics.DrawLine(defaultPen1, AbsoluteBounds.Left, yPos, AbsoluteBounds.Right, yPos);
				e.Graphics.FillPolygon(backBrush, pt);
				e.Graphics.DrawPolygon(defaultPen1, pt);
			}
			else if(Ftrig)
			{
				Point[] pt = new Point[3];
				// Falling-edge triangle mirrors the rising one from the right edge and points
				// left; leftConn indents it one pixel further.
				int indent = leftConn == true ? offset + 1 : 1;

				pt[0].X = AbsoluteBounds.Right - indent;			pt[0].Y = yPos + offset;
				pt[1].X = AbsoluteBounds.Right - indent;			pt[1].Y = yPos  - offset;
				pt[2].X = AbsoluteBounds.Right - indent - offset;	pt[2].Y = yPos;

				Brush backBrush = PaintObjects.GetBrush(fillColor);

				e.Graphics.DrawLine(defaultPen1, AbsoluteBounds.Left, yPos, AbsoluteBounds.Right, yPos);
				e.Graphics.FillPolygon(backBrush, pt);
				e.Graphics.DrawPolygon(defaultPen1, pt);
			}
			else if(Negation)
			{
				Brush backBrush = PaintObjects.GetBrush(fillColor);

				// For left connectors the left half uses the second line colour and the right half
				// the main colour, both at the online width.
				if(leftConn)
				{
					Pen usedPen = PaintObjects.GetAnyPen(trolineColor, width);
					e.Graphics.DrawLine(usedPen, AbsoluteBounds.Left, yPos, AbsoluteBounds.Left + AbsoluteBounds.Width / 2, yPos);
					e.Graphics.DrawLine(defaultPen, AbsoluteBounds.Left + AbsoluteBounds.Width / 2, yPos, AbsoluteBounds.Right, yPos);
				}

				// The circle is offset+1 wide and centred; e.g. left 0, top 0, width 40, height 20
				// gives offset 10 and an 11-pixel circle at (14,4).
				e.Graphics.FillEllipse(backBrush, AbsoluteBounds.Left + (AbsoluteBounds.Width -offset) / 2 -1, yPos- offset / 2 - 1, offset + 1, offset + 1);
				e.Graphics.DrawEllipse(System.Drawing.Pens.Black, AbsoluteBounds.Left + (AbsoluteBounds.Width -offset) / 2  -1, yPos- offset / 2 - 1, offset + 1, offset + 1);
			}
			else if(_bDeleted)
			{
				Rectangle rc1 = AbsoluteBounds;
				rc1.Inflate(-1, -1);
				Pen tmpPen = PaintObjects.GetMediumPen(Color.Blue);
				e.Graphics.DrawRectangle(tmpPen, rc1);
				tmpPen = PaintObjects.GetPen(Color.Blue);
				e.Graphics.DrawLine(tmpPen, rc1.X, rc1.Y, rc1.X + rc1.Width, rc1.Y + rc1.Height);
				e.Graphics.DrawLine(tmpPen, rc1.X, rc1.Y + rc1.Height, rc1.X + rc1.Width, rc1.Y);
			}
			else if(_bChanged)
			{
				Rectangle rc1 = AbsoluteBounds;
				rc1.Inflate(-1, -1);
				Pen tmpPen = PaintObjects.GetMediumPen(Color.Red);
				e.Graphics.DrawRectangle(tmpPen, rc1);
			}
			else if(_bAdded)
			{
				Rectangle rc1 = AbsoluteBounds;
				rc1.Inflate(-1, -1);
				Pen tmpPen = PaintObjects.GetMediumPen(Color.Green);
				e.Graphics.DrawRectangle(tmpPen, rc1);
			}
			else
			{
				// Plain connector: a horizontal centre line, and for left connectors wider than 10
				// pixels without an online value, a 3-pixel vertical tick at the centre.
				e.Graphics.DrawLine(defaultPen, AbsoluteBounds.Left, yPos, AbsoluteBounds.Right, yPos);
				if(leftConn)
				{
					if(AbsoluteBounds.Width > 10 && _onlineValue == null)
						e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Left + AbsoluteBounds.Width / 2, yPos - 1, AbsoluteBounds.Left + AbsoluteBounds.Width / 2, yPos + 1);
				}
				// InOut adds a double-headed arrow 4 pixels above the centre line, spanning the
				// full width.
				if(InOut)
				{
					e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Left, yPos - 4,	AbsoluteBounds.Right,		yPos-4);
					e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Left, yPos - 4,	AbsoluteBounds.Left + 2,	yPos-6);
					e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Left, yPos - 4,	AbsoluteBounds.Left + 2,	yPos-2);
					e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Right,yPos - 4,	AbsoluteBounds.Right - 2,	yPos-6);
					e.Graphics.DrawLine(invertedPen, AbsoluteBounds.Right,yPos - 4,	AbsoluteBounds.Right - 2,	yPos-2);
				}
			}


// the abpve generated line is cut of at the connetor start points, so deal with this
			if(this.BackColor != Color.Transparent && !Negation && !Ftrig && !Rtrig && !Set)
			{
				// clear the backcolor to produce new lines (see above)
				Pen p = PaintObjects.GetPen(this.BackColor);
				// Runs only for an opaque background and when no set box, triangle or circle was
				// drawn; it paints the rows at yPos-1 and yPos+1 across the whole width in
				// BackColor, over whatever the earlier variant left there.
				e.Graphics.DrawLine(p, AbsoluteBounds.Left, AbsoluteBounds.Top + AbsoluteBounds.Height / 2 - 1, AbsoluteBounds.Right, AbsoluteBounds.Top+ AbsoluteBounds.Height / 2 - 1 );
				e.Graphics.DrawLine(p, AbsoluteBounds.Left, AbsoluteBounds.Top + AbsoluteBounds.Height / 2 + 1, AbsoluteBounds.Right, AbsoluteBounds.Top+ AbsoluteBounds.Height / 2 + 1 );
			}

			// The focus rectangle is inset by one pixel like the selection fill, in the current
			// main and background colours.
			if(Focused)
			{
				Rectangle rcInside = this.AbsoluteBounds;
				rcInside.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, rcInside, fore, back);
			}

			// Drop markers are painted last so they sit on top, and only while the top-level
			// network cell holds a drop object.
			GfxNetworkCell obj = TopLevelParent as GfxNetworkCell;
			System.Diagnostics.Debug.Assert(obj != null);
			if(obj.DropObject != null)
				this.PaintDropPositions(e, obj.DropObject, obj.DropPoint);
		}

		/// <summary>
		/// Each flag property sets or clears only its own bit in _iFlags, leaving the other flags
		/// untouched.
		/// </summary>
		public bool Negation
		{
			get { return ((_iFlags & _ciNegation) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciNegation;
				else
					_iFlags &= ~_ciNegation;
			}
		}

		public bool Set
		{
			get { return ((_iFlags & _ciSet) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciSet;
				else
					_iFlags &= ~_ciSet;
			}
		}

		public bool Rtrig
		{
			get { return ((_iFlags & _ciRtrig) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciRtrig;
				else
					_iFlags &= ~_ciRtrig;
			}
		}

		public bool Ftrig
		{
			get { return ((_iFlags & _ciFtrig) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciFtrig;
				else
					_iFlags &= ~_ciFtrig;
			}
		}

		/// <summary>
		/// NoDrop blocks most toolbox and tree drops, but not branch insertion, jump/return into an
		/// empty destination, Input above, tree operands or boxes at Left/Right, or operands.
		/// </summary>
		public bool NoDrop
		{
			get { return ((_iFlags & _ciNoDrop) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciNoDrop;
				else
					_iFlags &= ~_ciNoDrop;
			}
		}

		/// <summary>
		/// DropOnlyAssign rejects jump/return on the right, limits inner toolbox drops to
		/// Assignment and rejects tree boxes inside.
		/// </summary>
		public bool DropOnlyAssign
		{
			get { return ((_iFlags & _ciDropOnlyAssign )!= 0); }
			set
			{
				if(value)
					_iFlags |= _ciDropOnlyAssign;
				else
					_iFlags &= ~_ciDropOnlyAssign;
			}
		}

		/// <summary>
		/// InOut only changes the plain-line drawing.
		/// </summary>
		public bool InOut
		{
			get { return ((_iFlags & _ciInOut )!= 0); }
			set
			{
				if(value)
					_iFlags |= _ciInOut;
				else
					_iFlags &= ~_ciInOut;
			}
		}

		public bool AllowConnOutput
		{
			get { return ((_iFlags & _ciAllowConnOutput) != 0); }
			set
			{
				if(value)
					_iFlags |= _ciAllowConnOutput;
				else
					_iFlags &= ~_ciAllowConnOutput;
			}
		}

		public bool NonMovable
		{
			get { return _bNonMovable; }
			set { _bNonMovable = value; }
		}

		/// <summary>
		/// A null online value leaves default colours and width 1 and allows the centre tick on
		/// left connectors.
		/// </summary>
		public INWLOnlineValue OnlineValue
		{
			get { return _onlineValue; }
			set { _onlineValue = value; }
		}

		// comes from INWLDropCell
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if(objectToDrop == null)
				return Pos.None;

			Rectangle rc;

			if(AcceptDropAt(objectToDrop, Pos.Left) && Contains(Pos.Left, p, out rc))
				 return Pos.Left;
			else if(AcceptDropAt(objectToDrop, Pos.Right) && Contains(Pos.Right, p, out rc))
				 return Pos.Right;
			else if(AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out rc))
				 return Pos.Up;
			else if(AcceptDropAt(objectToDrop, Pos.Down) && Contains(Pos.Down, p, out rc))
				 return Pos.Down;
			else if(AcceptDropAt(objectToDrop, Pos.Inside) && Contains(Pos.Inside, p, out rc))
				 return Pos.Inside;

			return Pos.None;
		}

		// comes from INWLDropCell
		// check if the cell connector accepts the objects to drop at a specified position
		public bool AcceptDropAt(object o, Pos pos)
		{
			if(o != null)
			{
				if (o is IToolBoxItem)
				{
					NWLToolBoxItem nwlObj = o as NWLToolBoxItem;
					if (nwlObj == null)
						return false;

					if(Tag is long)
					{
						long cLCTag = NWLElementPosition.GetPositionType((long)Tag);

						// Contacts, negated contacts and any box may go left of a 0x500000000000L
						// connector unless NoDrop is set.
						if(pos == Pos.Left && cLCTag == 0x500000000000L)
						{ // check for boxes which are allowed at left position
							if(nwlObj == NWLToolBoxItem.Contact || nwlObj == NWLToolBoxItem.ContactNegated || nwlObj.IsBox == true)
							{
								if(NoDrop == false)
									return true;
							}
						}
						if(pos == Pos.Right && cLCTag == 0x500000000000L)
						{ // check for boxes which are allowed at right position
							if(nwlObj == NWLToolBoxItem.Coil || nwlObj == NWLToolBoxItem.CoilSet || nwlObj == NWLToolBoxItem.CoilReset || nwlObj == NWLToolBoxItem.Assignment)
							{
								if(NoDrop == false)
									return true;
							}
						}
						if(pos == Pos.Right && cLCTag == 0x500000000000L)
						{ // check for boxes which are allowed at right position
							if(nwlObj == NWLToolBoxItem.Jump || nwlObj == NWLToolBoxItem.Return)
							{
								if(NoDrop == false && DropOnlyAssign == false)
									return true;
							}
						}
						if(pos == Pos.Inside)
						{ // check for boxes which are allowed at inside position
							if(nwlObj == NWLToolBoxItem.Branch || nwlObj == NWLToolBoxItem.LDBranch)
							{
								if(((TopLevelParent as GfxNetworkCell).ReadOnly == false))
								{
									// && binds tighter than ||: either a 0x500000000000L connector
									// wider than 10 pixels, or a 0x200000000000L/0x400000000000L
									// connector with AllowSplit set; read-only networks never
									// accept branches.
									if(cLCTag == 0x500000000000L && AbsoluteBounds.Width > 10 ||
										(cLCTag == 0x200000000000L || cLCTag == 0x400000000000L) && _bAllowSplit)
									{
										return true;
									}
								}
							}	
						}
						if(pos == Pos.Inside && cLCTag == 0x700000000000L)
						{ // check for boxes which are allowed at inside source position
						
							// ConversionBox passes this list but is excluded again by the next
							// test, so it is never accepted here.
							if(nwlObj == NWLToolBoxItem.Contact || nwlObj == NWLToolBoxItem.ContactNegated ||
								Common.IsLDBoxItem(nwlObj) || 
								nwlObj == NWLToolBoxItem.Coil || nwlObj == NWLToolBoxItem.CoilSet || nwlObj == NWLToolBoxItem.CoilReset || nwlObj == NWLToolBoxItem.Assignment ||
								Common.IsBooleanOperatorsBoxItem(nwlObj) || nwlObj == NWLToolBoxItem.EmptyBox || nwlObj == NWLToolBoxItem.EmptyBoxEnEno || nwlObj == NWLToolBoxItem.ConversionBox
								)
							{
								if(NoDrop == false &&  nwlObj != NWLToolBoxItem.ConversionBox )
									return true;
							}
						}
						// Jump and Return go inside a 0x700000000000L connector only when
						// EmptyDestination is set, regardless of NoDrop.
						if(pos == Pos.Inside && cLCTag == 0x700000000000L && _bEmptyDestinationDemux == true)
						{
							if(nwlObj == NWLToolBoxItem.Jump || nwlObj == NWLToolBoxItem.Return)
								return true;
						}
						if(pos == Pos.Inside)
						{ // check for boxes which are allowed at innerdestination and rightconnector positions
							if(cLCTag == 0x100000000000L || cLCTag == 0x200000000000L)
							{	
							
							// Inner drops at 0x100000000000L and 0x200000000000L accept any
							// toolbox item except inputs, jumps, returns, parallel contacts,
							// networks and branches.
							if(NoDrop == false && nwlObj != NWLToolBoxItem.Input && nwlObj != NWLToolBoxItem.Jump && nwlObj != NWLToolBoxItem.Return &&
								nwlObj != NWLToolBoxItem.ContactParallel && nwlObj != NWLToolBoxItem.ContactParallelNegated && nwlObj != NWLToolBoxItem.Network &&
								nwlObj != NWLToolBoxItem.Branch && nwlObj != NWLToolBoxItem.LDBranch)
								{
									if(DropOnlyAssign == false || nwlObj == NWLToolBoxItem.Assignment)
									return true;
								}
							}
						}
						if(pos == Pos.Up || pos == Pos.Down)
						{ // check for boxes which are allowed at up/down position
							if((TopLevelParent as GfxNetworkCell).ReadOnly == false && cLCTag == 0x700000000000L)
							{
								if(nwlObj == NWLToolBoxItem.Branch || nwlObj == NWLToolBoxItem.LDBranch)
									return true;
							}
						}
						// Input added at a new branch before current network element
						if(pos == Pos.Up && nwlObj == NWLToolBoxItem.Input && AllowInputBefore == true)
						{
							return true;
						}
					}
				}
				else if(o is IBoxTree)
				{
					IBoxTree nwlObj = o as IBoxTree;
					if(nwlObj is IBoxTreeOperand)
					{
						IBoxTreeOperand obj = nwlObj as IBoxTreeOperand;
						if(Tag is long)
						{
							long cLCTag = NWLElementPosition.GetPositionType((long)Tag);

							// Tree operands go left or right only when their type is BOOL,
							// compared case-insensitively.
							if(pos == Pos.Left && cLCTag == 0x500000000000L && obj != null && String.Compare(obj.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
								return true;
							if(pos == Pos.Right && cLCTag == 0x500000000000L && obj != null && String.Compare(obj.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
								return true;
							if(pos == Pos.Inside && (cLCTag == 0x100000000000L || cLCTag == 0x200000000000L) && NoDrop == false)
								return true;
						}
					}
					else if(nwlObj is IBoxTreeBox)
					{
						if(Tag is long)
						{
							long cLCTag = NWLElementPosition.GetPositionType((long)Tag);

							if(pos == Pos.Left && cLCTag == 0x500000000000L)
								return true;
							if(pos == Pos.Inside && (cLCTag == 0x100000000000L || cLCTag == 0x200000000000L) && NoDrop == false && DropOnlyAssign == false)
								return true;
						}
					}
				}
				else if(o is IOperand)
				{
					if(Tag is long)
					{
						IOperand op = o as IOperand;
						long cLCTag = NWLElementPosition.GetPositionType((long)Tag);

						// Operands flagged as jump or return are refused on the left; any operand
						// is accepted on the right.
						if(pos == Pos.Left && cLCTag == 0x500000000000L && (op.Flags.Jump == false && op.Flags.Return == false))
							return true;
						if(pos == Pos.Right && cLCTag == 0x500000000000L)
							return true;
					}
				}
			}
			return false;		// default case
		}

		// comes from INWLDropCell
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			Point[] pts;
			Rectangle rc = AbsoluteBounds;
			int nOffs = 0;
			bool bHighlight;

			// Left and Right share this size, e.g. height 20 gives 7: a triangle 7 wide and 14
			// tall from the centre of the edge.
			nOffs = rc.Height/4 + 2;

			if(this.AcceptDropAt(dropObj, Pos.Left))
			{
				bHighlight = this.Contains(Pos.Left, dropPoint, out rc);
				if(bHighlight)
					nOffs++;

				pts = new Point[3];

				//Left
				pts[0].X = AbsoluteBounds.Left;
				if(bHighlight)
					pts[0].X--;
				pts[0].Y = AbsoluteBounds.Top + AbsoluteBounds.Height/2;
				pts[1].X = pts[0].X + nOffs;
				pts[1].Y = pts[0].Y - nOffs;
				pts[2].X = pts[1].X; 
				pts[2].Y = pts[0].Y + nOffs;

				Color hlColor = Color.LightGray;
				if(bHighlight)
				{
					hlColor = Color.LightGreen;
					// Undoing the increment lets the Right marker start from the same base size.
					nOffs--;
				}
				Brush hlBrush = PaintObjects.GetBrush(hlColor);
				e.Graphics.FillPolygon(hlBrush, pts);
				e.Graphics.DrawPolygon(System.Drawing.Pens.Black, pts);
			}

			if(this.AcceptDropAt(dropObj, Pos.Right))
			{
				bHighlight = this.Contains(Pos.Right, dropPoint, out rc);
				if(bHighlight)
					nOffs++;

				pts = new Point[3];

				//Right
				pts[0].X = AbsoluteBounds.Right-1;
				if(bHighlight)
					pts[0].X++;
				pts[0].Y = AbsoluteBounds.Top + AbsoluteBounds.Height/2;
				pts[1].X = pts[0].X - nOffs;
				pts[1].Y = pts[0].Y - nOffs;
				pts[2].X = pts[1].X; 
				pts[2].Y = pts[0].Y + nOffs;

				Color hlColor = Color.LightGray;
				if(bHighlight)
				{
					hlColor = Color.LightGreen;
					nOffs--;
				}
				Brush hlBrush = PaintObjects.GetBrush(hlColor);
				e.Graphics.FillPolygon(hlBrush, pts);
				e.Graphics.DrawPolygon(System.Drawing.Pens.Black, pts);
			}

			if(this.AcceptDropAt(dropObj, Pos.Up))
			{
				// Up and Down use a smaller size and rc from Contains, the upper or lower half;
				// e.g. height 24 gives 5, a triangle 10 wide and 10 tall pointing away from the
				// centre.
				nOffs = base.AbsoluteBounds.Height/6 + 1;
				bHighlight = this.Contains(Pos.Up, dropPoint, out rc);
				if(bHighlight)
					nOffs++;

				pts = new Point[3];

				// Up
				pts[0].X = rc.Left + 2;
				if(bHighlight)
					pts[0].X--;
				pts[0].Y = rc.Bottom - 2;
				pts[1].X = pts[0].X + nOffs;
				pts[1].Y = pts[0].Y - 2 * nOffs;
				pts[2].X = pts[1].X + nOffs; 
				pts[2].Y = pts[0].Y;

				Brush hlBrush = Brushes.LightGray;
				if(bHighlight)
				{
					hlBrush = Brushes.LightGreen;
					nOffs--;
				}
				e.Graphics.FillPolygon(hlBrush, pts);
				e.Graphics.DrawPolygon(System.Drawing.Pens.Black, pts);
			}

			if(this.AcceptDropAt(dropObj, Pos.Down))
			{
				nOffs = base.AbsoluteBounds.Height/6 + 1;
				bHighlight = this.Contains(Pos.Down, dropPoint, out rc);
				if(bHighlight)
					nOffs++;

				pts = new Point[3];

				// Down
				pts[0].X = rc.Left + 2;
				if(bHighlight)
					pts[0].X--;
				pts[0].Y = rc.Top + 2;
				pts[1].X = pts[0].X + nOffs;
				pts[1].Y = pts[0].Y + 2 * nOffs;
				pts[2].X = pts[1].X + nOffs; 
				pts[2].Y = pts[0].Y;

				Brush hlBrush = Brushes.LightGray;
				if(bHighlight)
				{
					hlBrush = Brushes.LightGreen;
					nOffs--;
				}
				e.Graphics.FillPolygon(hlBrush, pts);
				e.Graphics.DrawPolygon(System.Drawing.Pens.Black, pts);
			}

			if(this.AcceptDropAt(dropObj, Pos.Inside))
			{
				// Inside is a diamond at the left edge, 2*nOffs wide, e.g. height 20 gives nOffs 6
				// and a 12-pixel diamond.
				nOffs = base.AbsoluteBounds.Height/4 + 1;
				bHighlight = this.Contains(Pos.Inside, dropPoint, out rc);
				if(bHighlight)
					nOffs++;

				pts = new Point[4];

				//Inside
				pts[0].X = AbsoluteBounds.Left;
				if(bHighlight)
					pts[0].X--;
				pts[0].Y = AbsoluteBounds.Top + AbsoluteBounds.Height/2;
				pts[1].X = pts[0].X + nOffs;
				pts[1].Y = pts[0].Y - nOffs;
				pts[2].X = pts[1].X + nOffs;
				pts[2].Y = pts[0].Y;

				pts[3].X = pts[1].X;
				pts[3].Y = pts[0].Y + nOffs;

				Color hlColor = Color.LightGray;
				if(bHighlight)
				{
					hlColor = Color.LightGreen;
				}
				Brush hlBrush = PaintObjects.GetBrush(hlColor);
				e.Graphics.FillPolygon(hlBrush, pts);
				e.Graphics.DrawPolygon(System.Drawing.Pens.Black, pts);
			}
		}

		/// <summary>
		/// Always reports None; assignments are ignored.
		/// </summary>
		public Pos HiddenInsertion
		{
			get { return Pos.None; }
			set{}
		}

		// returns the part of the cell belonging to the given position
		// and checks whether the point lies inside it
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			switch(position)
			{
				case Pos.Left:
					r = new Rectangle(base.AbsoluteBounds.X, base.AbsoluteBounds.Y, base.AbsoluteBounds.Width/2, base.AbsoluteBounds.Height);
					break;
				case Pos.Right:
					r = new Rectangle(base.AbsoluteBounds.X+base.AbsoluteBounds.Width/2, base.AbsoluteBounds.Y, base.AbsoluteBounds.Width/2, base.AbsoluteBounds.Height);
					break;
				case Pos.Inside:
					r = new Rectangle(base.AbsoluteBounds.X, base.AbsoluteBounds.Y, base.AbsoluteBounds.Width, base.AbsoluteBounds.Height);
					break;
				case Pos.Up:
					r = new Rectangle(base.AbsoluteBounds.X, base.AbsoluteBounds.Y, base.AbsoluteBounds.Width, base.AbsoluteBounds.Height/2);
					break;
				case Pos.Down:
					r = new Rectangle(base.AbsoluteBounds.X, base.AbsoluteBounds.Y+base.AbsoluteBounds.Height/2, base.AbsoluteBounds.Width, base.AbsoluteBounds.Height/2);
					break;
				default:
					r = new Rectangle();
					return false;
			}
			return r.Contains(p);
		}

		/// <summary>
		/// Read by AcceptDropAt to allow branches inside 0x200000000000L/0x400000000000L
		/// connectors.
		/// </summary>
		public bool AllowSplit
		{
			get{return _bAllowSplit;}
			set{_bAllowSplit = value;}
		}

		public bool EmptyDestination
		{
			get{return _bEmptyDestinationDemux;}
			set{_bEmptyDestinationDemux = value;}
		}

		/// <summary>
		/// The edit-state flags choose the marker painted and block selection.
		/// </summary>
		public bool Deleted
		{
			get{return _bDeleted;}
			set{_bDeleted = value;}
		}

		public bool Added
		{
			get{return _bAdded;}
			set{_bAdded = value;}
		}

		public bool Changed
		{
			get{return _bChanged;}
			set{_bChanged = value;}
		}

		public bool AllowInputBefore
		{
			get { return _bAllowInputBefore; }
			set { _bAllowInputBefore = value; }
		}

		/// <summary>
		/// Each flag owns a distinct bit, so they combine freely in _iFlags.
		/// </summary>
		const int _ciNegation =				0x00000001;
		const int _ciSet	=					0x00000002;
		const int _ciRtrig =					0x00000010;
		const int _ciFtrig =					0x00000020;
		const int _ciNoDrop =					0x00000040;
		const int _ciDropOnlyAssign =			0x00000080;
		const int _ciInOut =					0x00000100;
		const int _ciAllowConnOutput =			0x00000400;
		/// <summary>
		/// Starts at zero, so every bit flag is initially false.
		/// </summary>
		int		_iFlags;
		bool	_bNonMovable;
		bool	_bAllowSplit;
		bool	_bEmptyDestinationDemux;
		bool	_bAllowInputBefore;
		INWLOnlineValue	_onlineValue;

		bool	_bDeleted;
		bool	_bChanged;
		bool	_bAdded;
	}
}
