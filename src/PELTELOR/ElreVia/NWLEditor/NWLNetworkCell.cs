/*
 * Draws and drives one network row of the editor canvas. The row has a left margin with the
 * network number, a decoration strip coloured by change state, bookmark, breakpoint and execution
 * markers, and drop tabs while something is dragged over it. During a drag, SetDropContext reads
 * the dragged data and stores the object and its canvas point. It then sets the drag effect from
 * GetDropPosition on every nested drop cell and on this cell. The next paint calls
 * PaintDropPositions, which asks AcceptDropAt which of Up, Down, Begin and End apply and asks
 * Contains for their rectangles. The margin width is computed only while painting, so hit tests
 * and CanBeginDrag use the value from the last paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeclarationEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// The cell for one network
	/// </summary>
	internal class NWLNetworkCell : AbstractNWLBasicCell, INWLDragCell, INWLDropCell
	{
		/// <summary>
		/// Read on every paint, both for the single margin dot and for the per-element rectangles,
		/// which are stored relative to the cell.
		/// </summary>
		private BreakPointList _bpList = new BreakPointList();
		/// <summary>
		/// Object currently dragged over this cell, or null when no drag is active. While it is
		/// non-null, each paint also draws the drop tabs.
		/// </summary>
		private object          _draggedObject;
		/// <summary>
		/// Last drag point in canvas coordinates. It is kept so that a redraw also happens on the
		/// move that leaves the cell.
		/// </summary>
		private Point			_dragPoint;
		/// <summary>
		/// Size of the last Begin or End label text, measured in PaintDropPositions and read by
		/// Contains so the hit area matches the drawn label. It is zero until the first
		/// measurement.
		/// </summary>
		private SizeF			_sizeDropLabel;
		private bool			_bEmpty;
		private int				_iNumber;
		private bool            _bHasBookmark;
		private bool			_bHasCurrentExecutionPosition;
		private Rectangle       _rCurrentExecution;
		/// <summary>
		/// Set only in OnPaintCellLayer. Before the first paint it is zero, which makes the drop
		/// tabs 1 pixel wide and the drag margin empty.
		/// </summary>
		private int				_iMarginWidth;
		/// <summary>
		/// Only the Pos.End bit is tested in this class. While it is set, End drops are not
		/// painted, and toolbox items are refused at Begin and End.
		/// </summary>
		private Pos				_HiddenInsertion;
		private bool            _outcommented;
		private bool			_bFlowReached;
		private bool			_bReadOnly;
		private GfxCell			_firstCell;
		private GfxCell			_lastCell;
		/// <summary>
		/// Counts drawn as labels above (before) and below (after) the cell. Zero shows no label.
		/// </summary>
		private int				_iDeletedNWsBefore = 0;
		private int				_iDeletedNWsAfter = 0;

        /// <summary>
        /// Width of the decoration strip right of the margin, and the base size for the breakpoint
        /// dot. The field is static, so a change affects every cell.
        /// </summary>
        public static int DECORATION_SIZE = 16;

        public NWLNetworkCell(long lItemId)
            : base(lItemId)
		{
			
		}

        public bool OutCommented
        {
            get { return _outcommented; }
            set { _outcommented = value; }
        }

        /// <summary>
		/// The rectangle within the cell.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get 
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}

		/// <summary>
		/// Determines the desired cell size in the canvas.
		/// </summary>
        public override Size PreferredSize
        {
            // Returns the current size, so layout keeps whatever size was assigned to the cell.
            get { return Size; }
		}
		
		/// <summary>
		/// Indicates if this cell can be moved by the user.
		/// </summary>
		public override bool UserCanMove
		{
			get {return false;}
		}

		
		/// <summary>
		/// Indicates if this cell can be resized by the user.
		/// </summary>
		public override bool UserCanResize
		{
			get {return false;}
		}


		/// <summary>
		/// Indicates if this cell can be selected by the user.
		/// </summary>
		public override bool UserCanSelect
		{
			// Network rows are selectable; FakeNWLNetworkCell overrides this to false.
			get {return true;}
		}

		/// <summary>
		/// Process the OnPaint event
		/// </summary>
		/// <param name="e">consist of Point2D and Graphic</param>
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			// The base layer is painted first, and everything below draws over it.
			base.OnPaintCellLayer(e);

			Color cForeColor = this.ForeColor;
			Color cBackColor = this.BackColor;

			// The strip uses the flow-control-box colour once flow has reached this network, grey
			// otherwise. The change flags then override it in the order added, inserted, deleted,
			// changed, accepted, so the first flag that is set decides.
			Color cBackColorFlowControlBox = _bFlowReached ? (Color)Attr.FlowControlBox[StandardCellAttributes.BACK_COLOR] : (Color)Attr.Gray[StandardCellAttributes.BACK_COLOR];
            Color cBackColorDecoration = cBackColorFlowControlBox;
            if (_bAdded)
            {
                cBackColorDecoration = this.Adapter.ColorAdded;
            }
            else if (_bInserted)
            {
                cBackColorDecoration = this.Adapter.ColorInserted;
            }
            else if (_bDeleted)
            {
                cBackColorDecoration = this.Adapter.ColorDeleted;
            }
            else if (_bChanged)
            {
                cBackColorDecoration = this.Adapter.ColorChanged;
            }
            else if (_bAccepted)
            {
                cBackColorDecoration = Color.Gold;
            }


            // calculate the margin width (11 + network number size)
            SizeF sizeMarginNumber = e.Graphics.MeasureString("12345", Font);
            // Five digits are measured so the margin width does not depend on the actual number.
            // For example, if "12345" measures 35 pixels, the margin is 46 pixels. Later paint
            // steps and the hit tests reuse this value.
            _iMarginWidth = 11 + (int)sizeMarginNumber.Width;

			// indicate selection if necessary
			Rectangle rAbsoluteBounds = this.AbsoluteBounds;
			// Selection fill and focus rectangle cover only the margin, shrunk by 2 pixels on
			// every side.
			rAbsoluteBounds.Width = _iMarginWidth;
            rAbsoluteBounds.Inflate(-2, -2);
            if (Selected)
            {
				e.Graphics.FillRectangle(PaintObjects.GetBrush(Color.FromArgb(247, 226, 234)), rAbsoluteBounds);
            }
            if (Focused)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, rAbsoluteBounds, cForeColor, cBackColor); 
			}

            // Draw vertical bar to right of tabs 
            Pen penRight = PaintObjects.GetMediumPen(cForeColor);
			e.Graphics.DrawLine(penRight, 
				AbsoluteBounds.Left + _iMarginWidth, 
				AbsoluteBounds.Top,
				AbsoluteBounds.Left + _iMarginWidth,
				AbsoluteBounds.Bottom);

            // Draw network number

            // -1 => RET (otw. network number)
            string stNumber;
			if (_iNumber == -1)
			{
				stNumber = "RET";
			}
			else
			{
				stNumber = _iNumber.ToString();
			}

            // Determine text width
            Point aLoc = AbsoluteLocation;
			SizeF sizeNumber = e.Graphics.MeasureString(stNumber, Font);
			// Right-aligns the number 1 pixel left of the margin line. X comes from the margin
			// width alone, while Y keeps the cell's absolute top.
			aLoc.X = _iMarginWidth - (int)e.Graphics.MeasureString(stNumber, Font).Width - 1;

            // Draw string
            e.Graphics.DrawString(stNumber, Font, PaintObjects.GetBrush(cForeColor), aLoc);

            // Draw indicator for deleted networks before current location
            if (_iDeletedNWsBefore > 0)
            {
				stNumber = "<" + _iDeletedNWsBefore.ToString() + " deleted>";
				aLoc = AbsoluteLocation;
				// Puts the label one text line plus 2 pixels above the cell's top, in the space
				// before this network.
				aLoc.Y = aLoc.Y - (int)sizeNumber.Height - 2;
				e.Graphics.DrawString(stNumber, Font, PaintObjects.GetBrush(NWLOptions.Deleted), aLoc);
			}

            // Draw indicator for deleted networks after current location
            if (_iDeletedNWsAfter > 0)
            {
				stNumber = "<" + _iDeletedNWsAfter.ToString() + " deleted>";
				aLoc = AbsoluteLocation;
				// Puts the label 2 pixels below the cell's bottom edge.
				aLoc.Y = aLoc.Y + AbsoluteBounds.Height + 2;
				e.Graphics.DrawString(stNumber, Font, PaintObjects.GetBrush(NWLOptions.Deleted), aLoc);
			}

            // Draw indicator for current change descriptor
            {
                // The strip starts 1 pixel right of the margin line and spans the full cell
                // height.
                Rectangle rChangeDescriptor = new Rectangle(
                    AbsoluteLocation.X + _iMarginWidth + 1,
                    AbsoluteLocation.Y,
                    DECORATION_SIZE,
                    AbsoluteBounds.Height);
				e.Graphics.FillRectangle(PaintObjects.GetBrush(cBackColorDecoration), rChangeDescriptor);
			}

            // Draw bookmark indicator on the current decoration tab
            if (HasBookmark)
            {
                // Draw the bookmark icon
                Rectangle rBookmark = new Rectangle(
                    AbsoluteLocation.X + _iMarginWidth + 1,
                    AbsoluteLocation.Y + 3,
                    16, 16);

				e.Graphics.DrawIcon(Icons.BookmarkSmall, rBookmark);
			}

			// One dot summarizes all breakpoints. It is dark red if any breakpoint is enabled, and
			// light grey with a red outline if all are disabled. The loop stops at the first
			// enabled one.
			bool breakpointSet = false;
			bool breakpointActive = false;
			foreach (BreakpointRect bprect in _bpList.List())
			{
				breakpointSet = true;
				if (bprect.Enable)
				{
					breakpointActive = true;
					break;
				}
			}
            if (breakpointSet)
            {
                Point pBreakpoint = new Point(
                    AbsoluteLocation.X + _iMarginWidth + DECORATION_SIZE / 2,
                    AbsoluteLocation.Y + DECORATION_SIZE / 2);

                // With DECORATION_SIZE 16, size is 16/2-3 = 5. That gives a 10 by 10 circle
                // centred 8 pixels right of the margin line and 8 pixels below the cell top.
                int size = DECORATION_SIZE / 2 - 3;

                Rectangle rBreakpoint = new Rectangle(
                    pBreakpoint.X - size,
                    pBreakpoint.Y - size,
                    2 * size,
                    2 * size);
          
				if (breakpointActive)
				{
					e.Graphics.FillEllipse(Brushes.DarkRed, rBreakpoint);
					e.Graphics.DrawEllipse(Pens.DarkRed, rBreakpoint);
				}
				else
				{
					e.Graphics.FillEllipse(Brushes.LightGray, rBreakpoint);
					e.Graphics.DrawEllipse(Pens.DarkRed, rBreakpoint);
				}
			}


			// Draw arrow for current execution
			if (HasCurrentExecutionPosition)
			{
				// Eight points outline an arrow inside an 8 by 8 box starting 4 pixels into the
				// strip. The last point repeats the first to close the outline.
				Point a = AbsoluteLocation;
				int x = a.X + _iMarginWidth +  4;
				int y = a.Y + 4;
				Point[] p = new Point[8];

				p[0] = new Point( x, y+2);
				p[1] = new Point( x+4, y+2);
				p[2] = new Point( x+4, y);
				p[3] = new Point( x+8, y+4);
				p[4] = new Point( x+4, y+8);
				p[5] = new Point( x+4, y+6);
				p[6] = new Point( x, y+6);
				p[7] = new Point( x, y+2);

                e.Graphics.FillPolygon(Brushes.Yellow, p);
                e.Graphics.DrawPolygon(Pens.Black, p);
            }


            // If a network cell contains the destination cell of current navigation,
            // a subcell is the anchor. Remove the focus rectangle so that a fadeout takes
            // only the destination cell.
            GfxCell focusedCell = Control.FocusedCell;
            if (focusedCell != null && focusedCell.TopLevelParent == this)
			{
                Brush bBackColor = PaintObjects.GetBrush(cBackColor);
                Rectangle rectbounds = this.AbsoluteBounds;
                // X is replaced by margin plus strip plus 3 pixels, while the width stays the full
                // cell width.
                rectbounds.X = _iMarginWidth+DECORATION_SIZE + 3;
				e.Graphics.FillRectangle(bBackColor, rectbounds);
			}


			// deleted after: draw little reverse icon
			if (_bDeletedAfter)
			{
				// A blue square of 14 pixels with a cross. Its top is 16+9 = 25 pixels above the
				// cell bottom, so it ends 11 pixels above the bottom.
				int x = _iMarginWidth+DECORATION_SIZE + 20;
                Rectangle r = new Rectangle(new Point(x, this.AbsoluteBounds.Bottom - DECORATION_SIZE - 9),
                    new Size(DECORATION_SIZE-2, DECORATION_SIZE-2));

				Pen pShadow = PaintObjects.GetMediumPen(Color.Blue);
                e.Graphics.DrawRectangle(pShadow, r);

                pShadow = PaintObjects.GetPen(Color.Blue);
				e.Graphics.DrawLine(pShadow, r.X, r.Y, r.X + r.Width, r.Y + r.Height);
                e.Graphics.DrawLine(pShadow, r.X, r.Y + r.Height, r.X + r.Width, r.Y);
			}

            // Draw breakpoints
            foreach (BreakpointRect bprect in _bpList.List())
            {
                // Rectangles are relative to the cell. Empty ones are skipped, the rest are offset
                // to absolute coordinates. Enabled breakpoints are filled, disabled ones are only
                // outlined.
                Rectangle rectBreakpoint = bprect.Rect;
                if (rectBreakpoint.IsEmpty == false)
                {
                    rectBreakpoint.Offset(this.AbsoluteBounds.Location);
					if (bprect.Enable == true)
					{
						e.Graphics.FillRectangle(Brushes.LightCoral, rectBreakpoint);
					}
					else
					{
						e.Graphics.DrawRectangle(Pens.LightCoral, rectBreakpoint);
					}
				}
            }

			// Draw current execution positions
			if (HasCurrentExecutionPosition && _rCurrentExecution.IsEmpty == false)
			{
                // Shown only when the flag is set and a non-empty rectangle was assigned. The
                // rectangle is cell-relative and offset the same way as breakpoints.
                Rectangle rectCurrentPosition = _rCurrentExecution;
                rectCurrentPosition.Offset(this.AbsoluteBounds.Location);
				e.Graphics.FillRectangle(Brushes.Yellow, rectCurrentPosition);
			}

			// Draw drop map if we are dragging
			if (DropObject != null)
			{
				// Drop tabs are drawn last so they stay above all other decorations.
				PaintDropPositions(e, DropObject, DropPoint);
			}


            if (Options.Singleton.ShowNetworkSeparators )
            {
                // The separator runs from the margin line to the right edge, along the cell's last
                // pixel row.
                e.Graphics.DrawLine(
                    PaintObjects.GetPen(Color.LightGray),
                    new Point(this.AbsoluteBounds.Left + _iMarginWidth, this.AbsoluteBounds.Bottom - 1),
                    new Point(this.AbsoluteBounds.Right, this.AbsoluteBounds.Bottom - 1));
			}
		}

		public bool EmptyNetwork
		{
			get
			{
				return _bEmpty;
			}
			set
			{
				_bEmpty = value;
			}
		}

		/// <summary>
		/// Sets drop context when dragging over this cell.
		/// </summary>
		/// <param name="e">Arguments of the drag operation.</param>
		public void SetDropContext(DragEventArgs e)
		{
			// Passing null ends a drag. If nothing was stored, a null argument does nothing at
			// all.
			object dragObject = null;

			// reset
			if (e == null && _draggedObject != null)
			{
				_draggedObject = null;
				Invalidate();
				return;
			}
 
			if (e != null)
			{
				// invalidate if necessary
				bool bRedraw = false;
 
				// get the dragged object
				bool bIsStringDragged = false;
				string stFormat = string.Empty;
				// Only the first listed format is matched against the known editor formats.
				// Otherwise any string format in the list wins, and failing that the data is
				// converted to a toolbox item.
				string[] formats = e.Data.GetFormats();
				if (formats.Length > 0)
				{
					stFormat = formats[0];
				}
				switch (stFormat)
				{
					case "DragNWLTree":
						dragObject = e.Data.GetData("DragNWLTree");
						break;
					case "DragNWLBox":
						dragObject = e.Data.GetData("DragNWLBox");
						break;
					case "DragNWLNetworks":
						// The "as" casts give null when the payload has another type. The stored
						// drag object is then null, and no position accepts it.
						dragObject = e.Data.GetData("DragNWLNetworks") as INetwork[];
						break;
					case "DragNWLOutput":
						dragObject = e.Data.GetData("DragNWLOutput") as IOperand;
						break;
					default:
						foreach (string format in formats)
						{
							if (format == typeof(string).ToString())
							{
								bIsStringDragged = true;
								dragObject = e.Data.GetData(typeof(string));
								break;
							}
						}
						if (!bIsStringDragged)
						{
							dragObject = Tools.ToolBoxItemFromDataObject(e.Data);
						}
						break;
				}
				
				// mark if redraw is necessary
				if (_draggedObject != dragObject)
				{
					_draggedObject = dragObject;
					bRedraw = true;
				}
 
				// determine the position of the mouse within the control
				Point p = this.Control.PointToCanvas(this.Control.PointToClient(new Point(e.X, e.Y)));
				// Redraws when the pointer is inside now or was inside at the last call, so the
				// tabs are cleared after it leaves.
				if (this.AbsoluteBounds.Contains(p) || this.AbsoluteBounds.Contains(_dragPoint))
				{
					bRedraw = true;
				}
				_dragPoint = p;
 
				// set the drag context according to the position of the mouse within the cell
				if (this.AbsoluteBounds.Contains(p))
				{
					// Nested cells are asked first and this cell last. When several accept, the
					// effect set by this cell is the one left on e.
					SetDropContextForEmbeddedCells(Cells, e, dragObject, p);
					SetDropContextForCell(this, e, dragObject, p);
				}
 
                // redraw if necessary
                if (bRedraw)
				{
					Invalidate();
				}
			}
		}
 
		private void SetDropContextForCell(INWLDropCell dropCell, DragEventArgs e, object draggedObject, Point p)
		{
			// Tests the stored object, while the branches below test the parameter. In the call
			// from SetDropContext both are the same object. If no position accepts, e.Effect is
			// left untouched.
			if (dropCell.GetDropPosition(_draggedObject, p) != Pos.None)
			{
				if (draggedObject is IToolBoxItem)
				{
					e.Effect = DragDropEffects.Copy;
				}
				else if (draggedObject is string)
				{
					e.Effect = DragDropEffects.Copy;
				}
				// 8 = CTRL key
				else if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
				{
					e.Effect = DragDropEffects.Copy;
				}
				else if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		private void SetDropContextForEmbeddedCells(GfxCellCollection cells, DragEventArgs e, object draggedObject, Point p)
		{
			foreach (GfxCell embeddedCell in cells)
			{
				INWLDropCell ndc = embeddedCell as INWLDropCell;
				if (ndc != null)
				{
					SetDropContextForCell(ndc, e, draggedObject, p);
				}
                if (embeddedCell.Cells.Count > 0)
				{
					// Recurses depth first, so drop cells at any nesting level are reached.
					SetDropContextForEmbeddedCells(embeddedCell.Cells, e, draggedObject, p);
				}
			}
		}

		public object DropObject
		{
			get
			{
				return _draggedObject;
			}
		}

		public Point DropPoint
		{
			get
			{
				return _dragPoint;
			}
		}

		public int Number
		{
			get
			{
				return _iNumber;
			}
			set
			{
				_iNumber = value;
			}
		}

        public bool HasBookmark
        {
            get 
            { 
                return _bHasBookmark; 
            }
            set
            {
                // Invalidates only on a real change, so repeated sets cost no repaint. The same
                // holds for the execution position and its rectangle.
                if (_bHasBookmark != value)
                {
                    _bHasBookmark = value;
                    Invalidate();
                }
            }
        }

		public bool HasCurrentExecutionPosition
		{
			get 
			{ 
				return _bHasCurrentExecutionPosition; 
			}
			set
			{
				if (_bHasCurrentExecutionPosition != value)
				{
					_bHasCurrentExecutionPosition = value;
					Invalidate();
				}
			}
		}


		/// <summary>
		/// Write-only. The rectangle is relative to the cell and is offset to absolute coordinates
		/// at paint time.
		/// </summary>
		public Rectangle CurrentExecutionRectangle
		{
			set
			{
				if (_rCurrentExecution != value)
				{
					_rCurrentExecution = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Read by the paint for the strip's base colour. Setting it does not invalidate, so the
		/// change shows on the next paint.
		/// </summary>
		public bool FlowReached
		{
			get { return _bFlowReached; }
			set { _bFlowReached = value; }
		}

		/// <summary>
		/// Returns the same list instance the paint reads, so breakpoints are changed in place.
		/// </summary>
		public BreakPointList BreakPointList
		{
			get {return _bpList;}
		}

		public bool ReadOnly
		{
			get 
			{
				return _bReadOnly;
			}
			set
			{
				_bReadOnly = value;
			}
		}

		public GfxCell NavigationFirstCell
		{
			get {return _firstCell;}
			set {_firstCell = value;}
		}

		public GfxCell NavigationLastCell
		{
			get {return _lastCell;}
			set {_lastCell = value;}
		}

		/// <summary>
		/// Checks Up, Down, Begin and End in that order and returns the first position that both
		/// accepts the object and contains p. A null object gives Pos.None.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop != null)
			{
				Rectangle r;
				if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
				{
					return Pos.Up;
				}
				if (AcceptDropAt(objectToDrop, Pos.Down) && Contains(Pos.Down, p, out r))
				{
					return Pos.Down;
				}
				if (AcceptDropAt(objectToDrop, Pos.Begin) && Contains(Pos.Begin, p, out r))
				{
					return Pos.Begin;
				}
				if (AcceptDropAt(objectToDrop, Pos.End) && Contains(Pos.End, p, out r))
				{
					return Pos.End;
				}
			}
			return Pos.None;
		}

		public bool AcceptDropAt(object o, Pos pos)
		{
			if (o != null)
			{
				// The editor is needed only for strings. Without it, project handle 0 and an empty
				// GUID are passed.
				NWLEditor nwlEditor = Control.Parent as NWLEditor;
				// ToolBox Items
				if (o is IToolBoxItem)
				{
					// insert between networks
					if (pos == Pos.Up && Number == 1 && o == NWLToolBoxItem.Network)
					{
						return true;
					}
					if (pos == Pos.Down && o == NWLToolBoxItem.Network)
					{
						return true;
					}
					// On an empty network we can insert only one element which is not an "Input", "Convert Box" or "Branch Point"
					if (pos == Pos.Begin && EmptyNetwork && ((_HiddenInsertion & Pos.End) == 0) && (o != NWLToolBoxItem.Input && o != NWLToolBoxItem.ConversionBox && o != NWLToolBoxItem.LDBranchPoint ))
					{
						return true;
					}
					// At the end we can insert a "Coil", "Set Coil", "Reset Coil", "Jump", "Return"
					if (pos == Pos.End && (_HiddenInsertion & Pos.End) == 0)
					{
						if (o == NWLToolBoxItem.Coil || o == NWLToolBoxItem.CoilSet || o == NWLToolBoxItem.CoilReset  || o == NWLToolBoxItem.Jump || o == NWLToolBoxItem.Return)
						{
							return true;
						}
					}
					if (pos == Pos.Up || pos == Pos.Down)
					{
						// any tool box item may be inserted between two networks
						return true;
					}
				}
					// tree box
				else if (o is IBoxTree)
				{
					// Tree items: BOOL operands (type compared case-insensitively) go to End
					// anywhere, or to Begin on an empty network. Boxes and assignments go only to
					// Begin on an empty network. Any tree item fits between networks.
					IBoxTreeOperand boxTreeOperand = o as IBoxTreeOperand;
					if (pos == Pos.Begin && EmptyNetwork
						&& boxTreeOperand != null && string.Compare(boxTreeOperand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}
					if (pos == Pos.End && boxTreeOperand != null && string.Compare(boxTreeOperand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}
					IBoxTreeBox boxTreeBox = o as IBoxTreeBox;
					if (pos == Pos.Begin && EmptyNetwork && boxTreeBox != null)
					{
						return true;
					}
					if (pos == Pos.Up || pos == Pos.Down)
					{
						return true;
					}
					IBoxTreeAssign boxTreeAssign = o as IBoxTreeAssign;
					if (pos == Pos.Begin && EmptyNetwork && boxTreeAssign != null)
					{
						return true;
					}
				}
				else if (o is INetwork[])		// new network(s) dragged from the outside
				{
					// Networks from outside are accepted above the first network only, and below
					// any network.
					if (pos == Pos.Up && Number == 1)
					{
						return true;
					}
					if (pos == Pos.Down)
					{
						return true;
					}
				}
				else if (o is IOperand)		// COIL dragged
				{
					if (pos == Pos.End)
					{
						return true;
					}
					// Operands are accepted at End and between networks always, and at Begin on an
					// empty network unless flagged as jump or return.
					if (pos == Pos.Begin && EmptyNetwork && !((o as IOperand).Flags.Jump == true) && !((o as IOperand).Flags.Return == true))
					{
						return true;
					}
					if (pos == Pos.Up || pos == Pos.Down)
					{
						return true;
					}
				}
				else if (o is string && pos == Pos.Begin && EmptyNetwork)	// string dragged (a variable to declare)
				{
					PELTELOR.ElreVia.Core.LanguageModel.IType typeDraggedVariable;
					// A string is accepted only when GetVariableToDeclare returns a non-empty
					// name. The type it resolves is not used.
					bool bCanBeDroppedInNW = !string.IsNullOrEmpty(Common.GetVariableToDeclare((nwlEditor == null) ? 0 : nwlEditor.ProjectHandle, (nwlEditor == null) ? Guid.Empty : nwlEditor.ObjectGuid, o as string, out typeDraggedVariable));
					if (bCanBeDroppedInNW)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Paint the drop positions
		/// </summary>
		/// <param name="e">contain Point2D and Graphic</param>
		/// <param name="dropObj">The dragged object</param>
		/// <param name="dropPoint">The current drag location</param>
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			Point[] p;
			Rectangle r;
			Brush b;

			// width and height of drop tabs
			int iWidth = _iMarginWidth/4/2+1;
			int iHeight = iWidth;
			if (AbsoluteBounds.Height < 3 * iWidth)
			{
				iHeight = 0;
			}

			if (AcceptDropAt(dropObj, Pos.Up))
			{
				bool bHighLight = false;
				bHighLight = Contains(Pos.Up, dropPoint, out r);
				// A highlighted tab grows by one and shifts 2 pixels left. The decrement below
				// restores iWidth before the Down tab uses it.
				if (bHighLight) iWidth++;

				// paint top area
				p = new Point[7];
				// Seven points trace an upward arrow. The head has a base 4·iWidth wide, with its
				// tip iWidth above the base line. The stem, between the first and third quarters
				// of the base, hangs iHeight below it. For example, with iWidth 6 the tip is 6
				// pixels above the base.
				p[0].X = this.AbsoluteBounds.Left + iWidth;
				if (bHighLight) p[0].X = p[0].X - 2;
				p[0].Y = this.AbsoluteBounds.Top + iWidth;
				p[1].X = p[0].X + 2 * iWidth;
				p[1].Y = p[0].Y - iWidth;
				p[2].X = p[1].X + 2 * iWidth;
				p[2].Y = p[0].Y;
				p[3].X = p[2].X - iWidth;
				p[3].Y = p[0].Y;
				p[4].X = p[3].X;
				p[4].Y = p[3].Y + iHeight;
				p[5].X = p[4].X - 2 * iWidth;
				p[5].Y = p[4].Y;
				p[6].X = p[5].X;
				p[6].Y = p[0].Y;
				
				// use normal drop color
				b = Brushes.LightGray;

				// use green if droppable
				if (bHighLight)
				{
					b = Brushes.LightGreen;
					iWidth--;
				}

				// draw
				e.Graphics.FillPolygon(b, p);
				e.Graphics.DrawPolygon(Pens.Black, p);
			}
			
			if (AcceptDropAt(dropObj, Pos.Down))
			{
				bool bHighLight = false;
				bHighLight = Contains(Pos.Down, dropPoint, out r);
				if (bHighLight) iWidth++;

				// paint bottom area
				p = new Point[7];
				p[0].X = this.AbsoluteBounds.Left + iWidth;
				if (bHighLight) p[0].X = p[0].X - 2;
				// Mirrored arrow. The base line sits 3+iWidth above the bottom, the tip points
				// down by iWidth, and the stem rises by iHeight.
				p[0].Y = this.AbsoluteBounds.Bottom - 3 - iWidth;
				p[1].X = p[0].X + 2 * iWidth;
				p[1].Y = p[0].Y + iWidth;
				p[2].X = p[1].X + 2 * iWidth;
				p[2].Y = p[0].Y;
				p[3].X = p[2].X - iWidth;
				p[3].Y = p[0].Y;
				p[4].X = p[3].X;
				p[4].Y = p[3].Y - iHeight;
				p[5].X = p[4].X - 2 * iWidth;
				p[5].Y = p[4].Y;
				p[6].X = p[5].X;
				p[6].Y = p[0].Y;

				// use normal drop color
				b = Brushes.LightGray;

				// use green if droppable
				if (bHighLight)
				{
					b = Brushes.LightGreen;
					iWidth--;
				}
				
				// draw
				e.Graphics.FillPolygon(b, p);
				e.Graphics.DrawPolygon(Pens.Black, p);
			}

			if (AcceptDropAt(dropObj, Pos.Begin))
			{
				string stInsertText = Strings.StartHere;
				IOperand op = dropObj as IOperand;
				// A BOOL operand that is neither jump nor return gets the convert-to-contact
				// label.
				if (op != null && string.Compare(op.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0 && !(op.Flags.Jump == true) && !(op.Flags.Return == true))
				{
					stInsertText = Strings.ConvertToContact;
				}
				// Measured before Contains, so the hit rectangle is computed from this text's
				// size.
				_sizeDropLabel = e.Graphics.MeasureString(stInsertText, Font);
				
				bool bHighLight = false;
				bHighLight = Contains(Pos.Begin, dropPoint, out r);
				int iHighlightOffset = 1;
				b = Brushes.LightGray;
				// The box is drawn 1 pixel larger than the hit area, or 2 when highlighted, and
				// the text offset grows with it.
				r.Inflate(1, 1);
				if (bHighLight)
				{
					r.Inflate(1, 1);
					iHighlightOffset++;
					b = Brushes.LightGreen;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawString(stInsertText, Font, Brushes.Black, r.Left + iHighlightOffset, r.Top + iHighlightOffset);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}

			// AcceptDropAt checks the hidden End bit only for toolbox items, so it is tested here
			// again for every kind of object.
			if (AcceptDropAt(dropObj, Pos.End) && (_HiddenInsertion & Pos.End) == 0)
			{
				string stInsertText = Strings.AddOutput;
				IBoxTreeOperand boxTree = dropObj as IBoxTreeOperand;
				// A BOOL tree operand gets the convert-to-coil label.
				if (boxTree != null && string.Compare(boxTree.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)
				{
					stInsertText = Strings.ConvertToCoil;
				}
				_sizeDropLabel = e.Graphics.MeasureString(stInsertText, Font);
				bool bHighLight = Contains(Pos.End, dropPoint, out r);

				int iHighlightOffset = 1;
				b = Brushes.LightGray;
				// due to clipping problems we inflate always by one
				r.Inflate(1, 1);
				if (bHighLight)
				{
					r.Inflate(1, 1);
					iHighlightOffset++;
					b = Brushes.LightGreen;
				}
				e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawString(stInsertText, Font, Brushes.Black, r.Left + iHighlightOffset, r.Top + iHighlightOffset);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
		}
 
		public Pos HiddenInsertion
		{
			set { _HiddenInsertion = value; }
			get { return _HiddenInsertion; }
		}

		/// <summary>
		/// Returns the hit rectangle of a drop position in canvas coordinates and whether p lies in
		/// it. Begin and End use the label size from the last paint, so before any label was
		/// measured their rectangles are empty and contain no point.
		/// </summary>
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			// width and height of drop tabs
			int iWidth = _iMarginWidth/4/2+1;
			int iHeight = iWidth;
			// Here the stem is dropped only for the first network, and only when the cell is under
			// three tab widths tall.
			if (AbsoluteBounds.Height < 3 * iWidth && Number == 1)
			{
				iHeight = 0;
			}

			switch(position)
			{
				case Pos.Up:
					r = new Rectangle(
						this.AbsoluteBounds.X + iWidth, this.AbsoluteBounds.Top,
						4 * iWidth, iWidth + iHeight);
					break;
				case Pos.Down:
					r = new Rectangle(
						this.AbsoluteBounds.X + iWidth, this.AbsoluteBounds.Bottom - 3 - iWidth - iHeight,
						4 * iWidth, iWidth + iHeight);
					break;
				case Pos.Begin:
					// The Begin label starts two margin widths right of the cell's left edge, with
					// its bottom 6 pixels above the cell bottom.
					r = new Rectangle(
						this.AbsoluteBounds.Left + 2 * _iMarginWidth, this.AbsoluteBounds.Bottom - (int)_sizeDropLabel.Height - 6, 
						(int)_sizeDropLabel.Width, (int)_sizeDropLabel.Height);
					break;
				case Pos.End:
					// The End label is right-aligned against the control's right edge, less the
					// vertical scrollbar width, with an extra gap of one label height.
					int iRightBorder = Control.Right-SystemInformation.VerticalScrollBarWidth;
					r = new Rectangle(
						iRightBorder - (int)_sizeDropLabel.Width - (int)_sizeDropLabel.Height, 
						this.AbsoluteBounds.Bottom - (int)_sizeDropLabel.Height - 6, (int)_sizeDropLabel.Width, (int)_sizeDropLabel.Height);
					break;
				default:
					// Pos.None and any other value give an empty rectangle and false.
					r = Rectangle.Empty;
					return false;
			}
			return r.Contains(p);
		}

		/// <summary>
		/// A drag can start only from the number margin. Before the first paint the margin width is
		/// zero, so no point starts a drag.
		/// </summary>
		public bool CanBeginDrag(Point p)
		{
			Rectangle r = this.AbsoluteBounds;
			r.Width = _iMarginWidth;
			return r.Contains(p);
		}

		public int DeletedNWsBefore
		{
			get
			{
				return _iDeletedNWsBefore;
			}
			// Plain setters with no invalidate, so new counts show on the next paint.
			set
			{
				_iDeletedNWsBefore = value;
			}
		}

		public int DeletedNWsAfter
		{
			get
			{
				return _iDeletedNWsAfter;
			}
			set
			{
				_iDeletedNWsAfter = value;
			}
		}
	}
}
