using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Base for the thin connector cells on a network line; holds drop-accept flags,
	/// edge/set/negation marks, branch start/end state and the online value drawn over the line.
	/// </summary>
	internal abstract class AbstractNWLConnectorCell : AbstractNWLBasicCell, IHasOnlineValue, INWLDropCell
	{
		#region Fields
		private bool _bNonMovable;
		private Accepts _drop;
		private bool? _bBoolean;
		protected bool _bCanDelete;
		protected INWLOnlineValue _online;
		protected uint? _cellValue;
		protected int _nIndex;
		private bool _bStartPoint;
		private bool _bPossibleEndPoint;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public AbstractNWLConnectorCell()
			: base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nItemId">Belonging item id</param>
		public AbstractNWLConnectorCell(long nItemId)
			: base(nItemId)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nItemId">Belonging item id</param>
		/// <param name="bInput">true, if input cell</param>
		/// <param name="nIndex">Item index</param>
		public AbstractNWLConnectorCell(long nItemId, bool bInput, int nIndex)
			: base(nItemId)
		{
			// Inputs and outputs of the same item are told apart by this flag together with the
			// index; the box connector's tree-drop rule compares both.
			_bInput = bInput;
			_nIndex = nIndex;
		}
		#endregion

		#region AbstractNWLConnectorCell Members
		#region Public Properties

		/// <summary>
		/// Manipulate accept flags
		/// </summary>
		public virtual bool CanDelete
		{
			get { return _bCanDelete; }
			set { _bCanDelete = value; }
		}

		/// <summary>
		/// Get/Set accepted drop flags
		/// </summary>
		public Accepts Accepts
		{
			get
			{
				return _drop;
			}
			set
			{
				_drop = value;
			}
		}

		/// <summary>
		/// Get/Set "can accept operand" flag
		/// </summary>
		public bool AcceptsOperand
		{
			get
			{
				// Each Accepts* property reads or toggles one bit of the shared flag set, so
				// setting one never clears another.
				return ((_drop & Accepts.Operand) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Operand;
				else
					_drop &= ~Accepts.Operand;
			}
		}

		/// <summary>
		/// Get/Set "can accept contact" flag
		/// </summary>
		public bool AcceptsContact
		{
			get
			{
				return ((_drop & Accepts.Contact) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Contact;
				else
					_drop &= ~Accepts.Contact;
			}
		}

		/// <summary>
		/// Get/Set "can accept box" flag
		/// </summary>
		public bool AcceptsBox
		{
			get
			{
				return ((_drop & Accepts.Box) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Box;
				else
					_drop &= ~Accepts.Box;
			}
		}

		/// <summary>
		/// Get/Set "can accept branch" flag
		/// </summary>
		public bool AcceptsBranch
		{
			get
			{
				return ((_drop & Accepts.Branch) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Branch;
				else
					_drop &= ~Accepts.Branch;
			}
		}
		/// <summary>
		/// Get/Set "can accept jump" flag
		/// </summary>
		public bool AcceptsJump
		{
			get
			{
				return ((_drop & Accepts.Jump) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Jump;
				else
					_drop &= ~Accepts.Jump;
			}
		}

		/// <summary>
		/// Get/Set "can accept return" flag
		/// </summary>
		public bool AcceptsReturn
		{
			get
			{
				return ((_drop & Accepts.Return) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Return;
				else
					_drop &= ~Accepts.Return;
			}
		}

		/// <summary>
		/// Get/Set "can accept assignment" flag
		/// </summary>
		public bool AcceptsAssignment
		{
			get
			{
				return ((_drop & Accepts.Assign) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Assign;
				else
					_drop &= ~Accepts.Assign;
			}

		}

		/// <summary>
		/// Get/Set "can accept coil" flag
		/// </summary>
		public bool AcceptsCoil
		{
			get
			{
				return ((_drop & Accepts.Coil) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.Coil;
				else
					_drop &= ~Accepts.Coil;
			}
		}

		/// <summary>
		/// Get/Set "can accept branch start" flag
		/// </summary>
		public bool AcceptsBranchStart
		{
			get
			{
				return ((_drop & Accepts.BranchStart) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.BranchStart;
				else
					_drop &= ~Accepts.BranchStart;

			}
		}

		/// <summary>
		/// Get/Set "can accept branch end" flag
		/// </summary>
		public bool AcceptsBranchEnd
		{
			get
			{
				return ((_drop & Accepts.BranchEnd) > 0);
			}
			set
			{
				if (value)
					_drop |= Accepts.BranchEnd;
				else
					_drop &= ~Accepts.BranchEnd;
			}
		}

		/// <summary>
		/// Get the item index
		/// </summary>
		public int Index
		{
			get
			{
				return _nIndex;
			}
		}

		/// <summary>
		/// Returns, if cell is input cell
		/// </summary>
		public bool Input
		{
			get { return _bInput; }
		}
		/// <summary>
		/// Defaults to true, so cells made with the shorter constructors count as inputs.
		/// </summary>
		protected bool _bInput = true;
	
		/// <summary>
		/// Get/Set negation flag
		/// </summary>
		public bool Negation { get; set; }

		/// <summary>
		/// Get/Set set flag
		/// </summary>
		public bool Set { get; set; }

		/// <summary>
		/// Get/Set positive edge detection flag
		/// </summary>
		public bool Rtrig { get; set; }

		/// <summary>
		/// Get/Set negative edge detection flag
		/// </summary>
		public bool Ftrig { get; set; }

		/// <summary>
		/// Get/Set address reference flag
		/// </summary>
		public bool Reference { get; set; }

		/// <summary>
		/// Get/Set branch start point flag
		/// </summary>
		public bool StartPoint
		{
			get { return _bStartPoint; }
			set { _bStartPoint = value; }
		}

		/// <summary>
		/// Get/Set branch possible end point flag
		/// </summary>
		public bool PossibleEndPoint
		{
			get { return _bPossibleEndPoint; }
			set { _bPossibleEndPoint = value; }
		}
		#endregion
		#endregion

		#region private fields

		/// <summary>
		/// Modifier rectangle to adjust paint
		/// </summary>
		private Rectangle _rectModifier = Rectangle.Empty;

		#endregion

		#region INWLDropCell Members

		/// <summary>
		/// Cell's display area
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}

		/// <summary>
		/// Overwrite getter
		/// </summary>
		public override Size PreferredSize
		{
			get
			{
				return Size;
			}
		}


		/// <summary>
		/// Is, cell movable by mouse
		/// </summary>
		public override bool UserCanMove
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Is, cell resizable by mouse
		/// </summary>
		public override bool UserCanResize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Is, cell selectable by mouse
		/// </summary>
		public override bool UserCanSelect
		{
			get
			{
				// A cell marked as deleted, added or changed cannot be selected, so these marks
				// stay visible and cannot be edited.
				if (_bDeleted || _bAdded || _bChanged)
					return false;

				return true;
			}
		}

		/// <summary>
		/// Paint box cell without labels
		/// </summary>
		/// <param name="e">Paint region</param>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);

			// The same pink background is rebuilt in OnPaintAboveCellLayer; change both together
			// or the focus frame won't match the fill.
			Color backColor = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
			Color foreColor = Selected ? ControlPaint.Dark(backColor) : ForeColor;
			Color layerColor = (BackColor == Color.Transparent ? Color.White : ForeColor);
			int nOffY = AbsoluteBounds.Top + AbsoluteBounds.Height / 2;
			int nMidY = AbsoluteBounds.Height / 2;
			int nBorder = 1;
			// The online value is copied into _cellValue only while painting; when there is no
			// valid online value it is reset to null, so no stale value stays.
			if (_online != null && _online.Valid)
			{
				_cellValue = _online.Value;
				if (_cellValue != null)
				{
					// BOOL values get a 3 pixel line and all other online types 1 pixel, so a live
					// BOOL line stands out.
					nBorder = (_online.Type == NWLOnlineValueType.typeBool) ? 3 : 1;
					if (_online.FlowState == FlowControlState.FlowNotReached)
						foreColor = Color.Gray; // if transition, FlowState is not set, because of theata function
					else if (_online.FlowState == FlowControlState.Monitored ||
						  _online.FlowState == FlowControlState.FlowReached)
						foreColor = (_cellValue == (uint)0) ? Color.Black : Color.Blue;
				}
				else
					foreColor = Color.Gray;
			}
			else
				_cellValue = null;
			Pen pen = PaintObjects.GetAnyPen(foreColor, nBorder);

			Pen pen1 = PaintObjects.GetAnyPen(foreColor, 1);
			bool bHover = false;
			// selected mode background
			if (Selected)
			{
				Brush backBrush = PaintObjects.GetBrush(backColor);
				Rectangle rect = AbsoluteBounds;
				rect.Inflate(-1, -1);
				e.Graphics.FillRectangle(backBrush, rect);
				// When focused, the dotted focus frame drawn above the cell replaces this solid
				// border.
				if (!Focused) // only dotted lines are drawn later
					e.Graphics.DrawRectangle(pen, rect);
			}
			else if (Control.Parent is NWLEditor && ((NWLEditor)Control.Parent).CellUnderMouse == this)
			{
				bHover = true;
				Rectangle rect = AbsoluteBounds;
				// passive mode background
				// hover frame for branch editing
				if (!_bPossibleEndPoint && !_bStartPoint)
					e.Graphics.FillRectangle(Brushes.LightGray, rect);

			}

			// Start point has priority: a cell flagged both ways draws only the start marker.
			if (StartPoint)
				DrawStartPoint(e, bHover);
			else if(PossibleEndPoint)
				DrawPossibleEndPoint(e, bHover);

			// The line is drawn after the branch markers so it stays visible on top of them.
			e.Graphics.DrawLine(pen, AbsoluteBounds.Left, nOffY, AbsoluteBounds.Right, nOffY);

			// Lines one pixel above and below the middle are painted in the background color,
			// which thins an anti-aliased or thick line; skipped when a mark is drawn there.
			if (BackColor != Color.Transparent && !Negation && !Ftrig && !Rtrig && !Set)
			{
				Pen penL = PaintObjects.GetPen(BackColor);
				e.Graphics.DrawLine(penL, AbsoluteBounds.Left, (AbsoluteBounds.Top + AbsoluteBounds.Height / 2) - 1, AbsoluteBounds.Right, (AbsoluteBounds.Top + AbsoluteBounds.Height / 2) - 1);
				e.Graphics.DrawLine(penL, AbsoluteBounds.Left, (AbsoluteBounds.Top + AbsoluteBounds.Height / 2) + 1, AbsoluteBounds.Right, (AbsoluteBounds.Top + AbsoluteBounds.Height / 2) + 1);
			}
		}		

		/// <summary>
		/// Paint all layers
		/// </summary>
		/// <param name="e">Paint region</param>
		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			Color backColor = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
			Color foreColor = Selected ? ControlPaint.Dark(backColor) : ForeColor;
			Color layerColor = (BackColor == Color.Transparent ? Color.White : BackColor);
			Rectangle rect = AbsoluteBounds;
			Pen pen1 = PaintObjects.GetAnyPen(foreColor, 1);
			int nOffY = rect.Top + rect.Height / 2;
			int nMidY = rect.Height / 2;

			Rectangle rectPaint = rect;
			// ModifierRectangle moves and may resize the area used for marks, so marks can sit at
			// a different place than the cell bounds; an empty size keeps the cell's size.
			rectPaint.Offset(_rectModifier.Location);
			if (!_rectModifier.Size.IsEmpty)
				rectPaint.Size = _rectModifier.Size;

			if (Negation)
			{
				Brush brush = PaintObjects.GetBrush(layerColor);
				// A circle of diameter half the height plus one, centered on the line at the left
				// edge; for a height of 20 that gives 11 px.
				Rectangle r = new Rectangle(rectPaint.Left, nOffY - nMidY / 2 - 1, nMidY + 1, nMidY + 1);
				e.Graphics.FillEllipse(brush, r);
				e.Graphics.DrawEllipse(Pens.Black, r);
			}

			// label
			if (Set)
			{
				Brush brush = PaintObjects.GetBrush(layerColor);
				e.Graphics.FillRectangle(brush, rectPaint);
				e.Graphics.DrawRectangle(Pens.Black, rectPaint);
				Rectangle rectText = rectPaint;
				rectText.X++;
				rectText.Width--;

				StringFormat sf = new StringFormat(StringFormat.GenericDefault);
				sf.Alignment = StringAlignment.Center;
				// Set combined with Negation shows "R" (reset) and Set alone shows "S", so a reset
				// is stored as a negated set.
				e.Graphics.DrawString(Negation ? "R" : "S", Font, Brushes.Black, rectText, sf);
			}
			else if (Rtrig)
			{
				Point[] points = new Point[3];
				int n = 1;
				points[0].X = rectPaint.Left + n;
				// Triangle with its base on the left edge, the full cell height high, pointing
				// right to the line center; Ftrig mirrors it on the right edge.
				points[0].Y = nOffY + nMidY;
				points[1].X = rectPaint.Left + n;
				points[1].Y = nOffY - nMidY;
				points[2].X = rectPaint.Left + n + nMidY;
				points[2].Y = nOffY;
				Brush brush = PaintObjects.GetBrush(layerColor);
				e.Graphics.DrawLine(pen1, rectPaint.Left, nOffY, rectPaint.Right, nOffY);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(pen1, points);

			}
			else if (Ftrig)
			{
				Point[] points = new Point[3];
				int n = 1;
				points[0].X = rectPaint.Right - n;
				points[0].Y = nOffY + nMidY;
				points[1].X = rectPaint.Right - n;
				points[1].Y = nOffY - nMidY;
				points[2].X = rectPaint.Right - n - nMidY;
				points[2].Y = nOffY;
				Brush brush = PaintObjects.GetBrush(layerColor);
				e.Graphics.DrawLine(pen1, rectPaint.Left, nOffY, rectPaint.Right, nOffY);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(pen1, points);
			}

			if (Reference)
			{
				Pen pen = PaintObjects.GetAnyPen(foreColor, 1);
				Rectangle rectArh = rectPaint;

				e.Graphics.DrawLine(pen, rectArh.Left, nOffY - 4, rectArh.Right, nOffY - 4);
				e.Graphics.DrawLine(pen, rectArh.Left, nOffY - 4, rectArh.Left + 2, nOffY - 6);
				e.Graphics.DrawLine(pen, rectArh.Left, nOffY - 4, rectArh.Left + 2, nOffY - 2);
				e.Graphics.DrawLine(pen, rectArh.Right, nOffY - 4, rectArh.Right - 2, nOffY - 6);
				e.Graphics.DrawLine(pen, rectArh.Right, nOffY - 4, rectArh.Right - 2, nOffY - 2);
			}
			// The delete mark has priority over changed and added frames, so only one change mark
			// is ever drawn.
			if (_bDeleted || _bDeletedBefore || _bDeletedAfter)
			{
				Rectangle r = rectPaint;
				r.Inflate(-1, -1);
				DrawDeleteMark(e.Graphics, r);
			}
			else if (_bChanged)
			{
				Rectangle r = rectPaint;
				r.Inflate(-1, -1);
				Pen p = PaintObjects.GetMediumPen(Color.Red);
				e.Graphics.DrawRectangle(p, r);
			}
			else if (_bAdded)
			{
				Rectangle r = rectPaint;
				r.Inflate(-1, -1);
				Pen p = PaintObjects.GetMediumPen(Color.Green);
				e.Graphics.DrawRectangle(p, r);
			}

			// focus frame
			if (Focused)
			{
				rect.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, rect, foreColor, backColor);
			}

			NWLNetworkCell nwlNetwork = TopLevelParent as NWLNetworkCell;
			// Connector cells are expected to live under a network cell; in a release build a
			// different parent throws at the DropObject access below.
			Debug.Assert(nwlNetwork != null);
			// highlight drop position
			if (nwlNetwork.DropObject != null)
				PaintDropPositions(e, nwlNetwork.DropObject, nwlNetwork.DropPoint);
		}

		private void DrawDeleteMark(Graphics g, Rectangle r)
		{
			Color c = Color.Blue;
			Pen p = PaintObjects.GetMediumPen(c);
			if (Adapter != null)
			{
				c = Adapter.ColorDeleted;
				// The safety editor draws the delete frame 2 pixels larger with a thick pen.
				if (Ad.IsSafetyEditor)
				{
					r.Inflate(2, 2);
					p = PaintObjects.GetThickPen(c);
				}
			}

			g.DrawRectangle(p, r);
			p = PaintObjects.GetPen(c);
			g.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom);
			g.DrawLine(p, r.Right, r.Top, r.Left, r.Bottom);
		}

		/// <summary>
		/// Get/Set non movable flag
		/// </summary>
		public bool NonMovable
		{
			get { return _bNonMovable; }
			set { _bNonMovable = value; }
		}

		/// <summary>
		/// Overwrite this method to implement a drop position test
		/// </summary>
		/// <param name="objectToDrop">The object to drop</param>
		/// <param name="p">The overall drop point</param>
		/// <returns>The drop position (None - no drop position)</returns>
		public virtual Pos GetDropPosition(object objectToDrop, Point p)
		{
			// check insert position: object can be dropped
			// only if accepted on the given position
			if (objectToDrop == null)
				return Pos.None;

			Rectangle r;
			// Positions are tested in the order Left, Right, Up, Down, Inside; because Inside
			// covers the whole cell it only wins when no side position accepts the object.
			if (AcceptDropAt(objectToDrop, Pos.Left) && Contains(Pos.Left, p, out r))
				return Pos.Left;
			else if (AcceptDropAt(objectToDrop, Pos.Right) && Contains(Pos.Right, p, out r))
				return Pos.Right;
			else if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
				return Pos.Up;
			else if (AcceptDropAt(objectToDrop, Pos.Down) && Contains(Pos.Down, p, out r))
				return Pos.Down;
			else if (AcceptDropAt(objectToDrop, Pos.Inside) && Contains(Pos.Inside, p, out r))
				return Pos.Inside;
			else
				return Pos.None;
		}

		/// <summary>
		/// Overwrite this method to check accept state
		/// </summary>
		/// <param name="o">Object to drop</param>
		/// <param name="pos">Position in cell to drop</param>
		/// <returns>true if cell acccepts this object at given position</returns>
		public abstract bool AcceptDropAt(object o, Pos pos);

		/// <summary>
		/// Highlight the given drop position
		/// </summary>
		/// <param name="e">Paint region</param>
		/// <param name="dropObj">The object, which is dropped</param>
		/// <param name="dropPoint">The overall drop point</param>
		public virtual void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			Point[] points;
			Rectangle r;
			// Arrow half-size: for a height of 20 it is 20/4+2 = 7, and one more when the pointer
			// is inside the region.
			int d = AbsoluteBounds.Height / 4 + 2;

			if (AcceptDropAt(dropObj, Pos.Left))
			{
				bool bInsert = Contains(Pos.Left, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[3];
				// The side arrows point inward from the cell edge; the active one moves out by one
				// pixel and is filled green.
				points[0].X = r.Left; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Top + r.Height / 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y - d;
				points[2].X = points[1].X;
				points[2].Y = points[0].Y + d;
				Color col = Color.LightGray;
				if (bInsert)
				{
					col = Color.LightGreen;
					d--;
				}

				Brush brush = PaintObjects.GetBrush(col);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
			if (AcceptDropAt(dropObj, Pos.Right))
			{
				bool bInsert = Contains(Pos.Right, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[3];
				points[0].X = r.Right - 1; if (bInsert) points[0].X += 1;
				points[0].Y = r.Top + r.Height / 2;
				points[1].X = points[0].X - d;
				points[1].Y = points[0].Y - d;
				points[2].X = points[1].X;
				points[2].Y = points[0].Y + d;
				Color col = Color.LightGray;
				if (bInsert)
				{
					col = Color.LightGreen;
					d--;
				}

				Brush brush = PaintObjects.GetBrush(col);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
			if (AcceptDropAt(dropObj, Pos.Up))
			{
				// Up and Down use a smaller triangle: for a height of 20 it is 20/6+1 = 4, which
				// gives an 8 pixel tall triangle.
				d = AbsoluteBounds.Height / 6 + 1;
				bool bInsert = Contains(Pos.Up, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[3];
				points[0].X = r.Left + 2; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Bottom - 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y - 2 * d;
				points[2].X = points[1].X + d;
				points[2].Y = points[0].Y;
				Brush brush = Brushes.LightGray;
				if (bInsert)
				{
					d--;
					brush = Brushes.LightGreen;
				}

				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
			if (AcceptDropAt(dropObj, Pos.Down))
			{
				d = AbsoluteBounds.Height / 6 + 1;
				bool bInsert = Contains(Pos.Down, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[3];
				points[0].X = r.Left + 2; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Top + 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y + 2 * d;
				points[2].X = points[1].X + d;
				points[2].Y = points[0].Y;

				Brush brush = Brushes.LightGray;
				if (bInsert)
				{
					d--;
					brush = Brushes.LightGreen;
				}

				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
			if (AcceptDropAt(dropObj, Pos.Inside))
			{
				d = AbsoluteBounds.Height / 4 + 1;
				bool bInsert = Contains(Pos.Inside, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[4];
				points[0].X = r.Left; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Top + r.Height / 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y - d;
				points[2].X = points[1].X + d;
				points[2].Y = points[0].Y;
				points[3].X = points[1].X;
				points[3].Y = points[0].Y + d;
				Color col = Color.LightGray;
				if (bInsert)
				{
					col = Color.LightGreen;
				}

				Brush brush = PaintObjects.GetBrush(col);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
		}


		/// <summary>
		/// Get/Set a possibly hidden insertion position, or Pos.None
		/// (e.g. operand)
		/// </summary>
		public Pos HiddenInsertion
		{
			// Always None, and the setter ignores its value; connector cells have no hidden
			// insertion position.
			get { return Pos.None; }
			set { }
		}


		/// <summary>
		/// Is a rectangle on a specified position to drop enabled
		/// Attention! The rectangle is given relative to the whole code cell
		/// at start of the drag operation
		/// </summary>
		/// <param name="position">Drop position</param>
		/// <param name="p">Given point</param>
		/// <param name="r">Overall rectangle</param>
		/// <returns>true if the point is contained in the rectangle</returns>
		public virtual bool Contains(Pos position, Point p, out Rectangle r)
		{
			// Uses the same modifier offset as painting, so hit regions line up with the drawn
			// marks.
			Rectangle rectPaint = AbsoluteBounds;
			rectPaint.Offset(_rectModifier.Location);
			if (!_rectModifier.Size.IsEmpty)
				rectPaint.Size = _rectModifier.Size;

			switch (position)
			{
				case Pos.Left:
					// Left and Right split the width in halves; with an odd width the last pixel
					// column is in neither half.
					r = new Rectangle(rectPaint.X, rectPaint.Y, rectPaint.Width / 2, rectPaint.Height);
					break;
				case Pos.Right:
					r = new Rectangle(rectPaint.X + rectPaint.Width / 2, rectPaint.Y,
						rectPaint.Width / 2, rectPaint.Height);
					break;
				case Pos.Inside:
					r = new Rectangle(rectPaint.X, rectPaint.Y, rectPaint.Width, rectPaint.Height);
					break;
				case Pos.Up:
					r = new Rectangle(rectPaint.X, rectPaint.Y, rectPaint.Width,
							rectPaint.Height / 2);
					break;
				case Pos.Down:
					r = new Rectangle(rectPaint.X, rectPaint.Y + rectPaint.Height / 2,
						rectPaint.Width, rectPaint.Height / 2);
					break;
				default:
					r = Rectangle.Empty;
					return false;
			}

			return r.Contains(p);
		}

		/// <summary>
		/// Draws the start point icon
		/// </summary>
		/// <param name="e">Paint region</param>
		/// <param name="bHover">Mouse hover flag</param>
		public virtual void DrawStartPoint(PaintEventArgs e, bool bHover)
		{
			Rectangle rect = AbsoluteBounds;
			if (bHover)
				rect.Inflate(2, 2);
			else if (!this.Focused)
				rect.Inflate(-1, -1);

			// Makes a square as tall as the cell, centered horizontally; for a 30x10 rect the
			// offset is 10.
			int nd = (rect.Width - rect.Height) / 2;
			rect.Size = new Size(rect.Height, rect.Height);
			rect.Offset(nd, 0);

			e.Graphics.FillRectangle(Brushes.Salmon, rect);
		}

		/// <summary>
		/// Draws the possible branch end point icon
		/// </summary>
		/// <param name="e">Paint region</param>
		/// <param name="bHover">Mouse hover flag</param>
		public virtual void DrawPossibleEndPoint(PaintEventArgs e, bool bHover)
		{
			Rectangle rect = AbsoluteBounds;
			if (bHover)
				rect.Inflate(2, 2);
			else if (!this.Focused)
				rect.Inflate(-1, -1);

			int nd = (rect.Width - rect.Height) / 2;
			rect.Size = new Size(rect.Height, rect.Height);
			rect.Offset(nd, 0);
			e.Graphics.FillRectangle(Brushes.LightBlue, rect);
		}

		/// <summary>
		/// Get/Set online value
		/// </summary>
		public INWLOnlineValue Online
		{
			get { return _online; }
			set { _online = value; }
		}

		/// <summary>
		/// Used for boolean address without address reference.
		/// At documentation downlad also set (0 or 1) and do not overlayed with online value "Online".
		/// </summary>
		public bool? Boolean
		{
			get { return _bBoolean; }
			set { _bBoolean = value; }
		}

		/// <summary>
		/// Get/Set the rectangle modifier, which is used for painting on location
		/// (only for RTrig, Ftrig and Set cells)
		/// </summary>
		public Rectangle ModifierRectangle
		{
			get { return _rectModifier; }
			set { _rectModifier = value; }
		}
		#endregion

		#region Events
		/// <summary>
		/// On mouse up
		/// </summary>
		/// <param name="e">Mouse event args</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// Releasing the left mouse button on a possible end point completes a pending branch
			// insertion.
			if (e.Button == MouseButtons.Left && _bPossibleEndPoint)
			{
				NWLEditor editor = Control.Parent as NWLEditor;
				if (editor != null)
					editor.FinishBranchInsertion();
			}
		}
		#endregion
	}
}
