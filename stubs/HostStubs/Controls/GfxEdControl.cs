// Stand-in for the host's graphical cell controls (Controls.Controls): GfxEdControl, the scrollable, zoomable control that shows and edits cells.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// Holds the top-level cells, paints them in three layers (below, cell, above) on a canvas that is
	/// scrolled and zoomed, hit-tests the mouse to cells, and keeps the selection and the focused cell.
	/// Canvas coordinates are the cells' AbsoluteBounds; client = canvas * zoom + scroll position.
	/// </summary>
	public class GfxEdControl : ContainerControl
	{
		private readonly GfxCellCollection _cells;
		private GfxCell _focusedCell;
		private GfxCell _hoveredCell;
		private GfxCell _mouseDownCell;
		private GfxCell _clickedCellWasFocused;
		// A selected cell pressed with Ctrl: it stays selected for a drag (a copy); the click takes it out.
		private GfxCell _cellToDeselectOnClick;
		private int _nUpdate;
		private int _nSelectionEventsSuppressed;
		// The modifier keys held as the last key event delivered them (Ctrl/Shift down before a click).
		private Keys _keyModifiers;
		private bool _bSelectionChangedPending;
		private bool _bCanvasDirty;
		private float _zoomFactor = 1.0f;
		private Size _canvasSize;
		private Size _minimumCanvasSize;

		public event GfxCellEventHandler CellAdded;
		public event GfxCellEventHandler CellRemoved;
		public event GfxCellEventHandler CellChanged;
		public event EventHandler FocusChanged;
		public event EventHandler SelectionChanged;
		public event EventHandler ZoomFactorChanged;
		public event PaintEventHandler PaintOverlay;

		public GfxEdControl()
		{
			_cells = new GfxCellCollection(this);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			AutoScroll = true;
			AutoUpdateCanvasSize = true;
		}

		#region Properties

		public GfxCellCollection Cells
		{
			get { return _cells; }
		}

		public GfxCell FocusedCell
		{
			get { return _focusedCell; }
			set
			{
				if (_focusedCell == value)
				{
					return;
				}
				GfxCell old = _focusedCell;
				_focusedCell = value;
				if (old != null)
				{
					old.Invalidate();
					old.RaiseLostFocus();
				}
				if (_focusedCell != null)
				{
					_focusedCell.Invalidate();
					_focusedCell.RaiseGotFocus();
				}
				if (FocusChanged != null)
				{
					FocusChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The selected cells of the whole tree, in tree order.
		/// </summary>
		public IList<GfxCell> SelectedCells
		{
			get
			{
				List<GfxCell> list = new List<GfxCell>();
				foreach (GfxCell cell in AllCells())
				{
					if (cell.Selected)
					{
						list.Add(cell);
					}
				}
				return list.AsReadOnly();
			}
		}

		/// <summary>
		/// The deepest visible cell under the mouse pointer, or null.
		/// </summary>
		public GfxCell HoveredCell
		{
			get { return _hoveredCell; }
		}

		/// <summary>
		/// The cell that already had the focus when the current click began (for click-to-edit).
		/// </summary>
		internal GfxCell ClickedCellWasFocused
		{
			get { return _clickedCellWasFocused; }
		}

		public float ZoomFactor
		{
			get { return _zoomFactor; }
			set
			{
				float zoom = value <= 0.0f ? 1.0f : value;
				if (zoom != _zoomFactor)
				{
					_zoomFactor = zoom;
					UpdateCanvasSize();
					Invalidate();
					if (ZoomFactorChanged != null)
					{
						ZoomFactorChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ZoomButtonVisible { get; set; }

		public Point CenterPoint { get; set; }

		public bool AutoUpdateCanvasSize { get; set; }

		/// <summary>
		/// Size of the canvas in canvas units; scrolling covers it at the current zoom.
		/// </summary>
		public Size CanvasSize
		{
			get { return _canvasSize; }
			set
			{
				_canvasSize = value;
				AutoScrollMinSize = new Size((int)Math.Ceiling(value.Width * _zoomFactor), (int)Math.Ceiling(value.Height * _zoomFactor));
			}
		}

		public Size MinimumCanvasSize
		{
			get { return _minimumCanvasSize; }
			set
			{
				_minimumCanvasSize = value;
				UpdateCanvasSize();
			}
		}

		/// <summary>
		/// The cell that takes cells without a place; kept for the editor.
		/// </summary>
		public GfxCell DanglingCellsArea { get; set; }

		public MouseTool MouseTool { get; set; }

		public PELTELOR.ElreVia.Core.CellSelectionHandler CellSelectionHandler { get; set; }

		public PELTELOR.ElreVia.Core.NeighborCellHandler NeighborCellHandler { get; set; }

		#endregion

		#region Updates and canvas

		public void BeginUpdate()
		{
			_nUpdate++;
		}

		public void EndUpdate()
		{
			if (_nUpdate > 0)
			{
				_nUpdate--;
			}
			if (_nUpdate == 0)
			{
				if (_bCanvasDirty)
				{
					UpdateCanvasSize();
				}
				Invalidate();
			}
		}

		private void UpdateCanvasSize()
		{
			_bCanvasDirty = false;
			if (!AutoUpdateCanvasSize)
			{
				CanvasSize = _canvasSize;
				return;
			}
			int nWidth = _minimumCanvasSize.Width;
			int nHeight = _minimumCanvasSize.Height;
			foreach (GfxCell cell in _cells)
			{
				if (cell.LocalVisible)
				{
					nWidth = Math.Max(nWidth, cell.Right);
					nHeight = Math.Max(nHeight, cell.Bottom);
				}
			}
			CanvasSize = new Size(nWidth, nHeight);
		}

		internal void OnCellLayoutChanged(GfxCell cell)
		{
			if (cell.Parent != null)
			{
				return;
			}
			if (_nUpdate > 0)
			{
				_bCanvasDirty = true;
			}
			else
			{
				UpdateCanvasSize();
			}
		}

		internal void OnCellAttached(GfxCell cell)
		{
			cell.Invalidate();
			if (cell.Parent == null)
			{
				OnCellLayoutChanged(cell);
				if (CellAdded != null)
				{
					CellAdded(this, new GfxCellEventArgs(cell));
				}
			}
			if (ContainsSelected(cell))
			{
				OnCellSelectedChanged(cell);
			}
		}

		internal void OnCellDetaching(GfxCell cell)
		{
			cell.Invalidate();
			if (_focusedCell != null && IsInSubtree(_focusedCell, cell))
			{
				FocusedCell = null;
			}
			if (_hoveredCell != null && IsInSubtree(_hoveredCell, cell))
			{
				_hoveredCell = null;
			}
			if (_mouseDownCell != null && IsInSubtree(_mouseDownCell, cell))
			{
				_mouseDownCell = null;
			}
		}

		internal void OnCellDetached(GfxCell cell)
		{
			if (cell.Parent == null && !_cells.Contains(cell))
			{
				if (_nUpdate > 0)
				{
					_bCanvasDirty = true;
				}
				else
				{
					UpdateCanvasSize();
				}
				if (CellRemoved != null)
				{
					CellRemoved(this, new GfxCellEventArgs(cell));
				}
			}
			if (ContainsSelected(cell))
			{
				OnCellSelectedChanged(cell);
			}
		}

		internal void OnCellReplaced(GfxCell cell)
		{
			if (CellChanged != null)
			{
				CellChanged(this, new GfxCellEventArgs(cell));
			}
		}

		internal void InvalidateCanvas(Rectangle rectCanvas)
		{
			if (_nUpdate > 0 || !IsHandleCreated)
			{
				return;
			}
			Rectangle r = RectangleToControl(rectCanvas);
			r.Inflate(3, 3);
			Invalidate(r, true);
		}

		private static bool IsInSubtree(GfxCell cell, GfxCell root)
		{
			for (GfxCell c = cell; c != null; c = c.Parent)
			{
				if (c == root)
				{
					return true;
				}
			}
			return false;
		}

		private static bool ContainsSelected(GfxCell root)
		{
			if (root.Selected)
			{
				return true;
			}
			if (root.HasCells)
			{
				foreach (GfxCell cell in root.Cells)
				{
					if (ContainsSelected(cell))
					{
						return true;
					}
				}
			}
			return false;
		}

		private IEnumerable<GfxCell> AllCells()
		{
			Stack<IEnumerator<GfxCell>> stack = new Stack<IEnumerator<GfxCell>>();
			stack.Push(_cells.GetEnumerator());
			while (stack.Count > 0)
			{
				IEnumerator<GfxCell> en = stack.Peek();
				if (!en.MoveNext())
				{
					stack.Pop();
					continue;
				}
				GfxCell cell = en.Current;
				yield return cell;
				if (cell.HasCells)
				{
					stack.Push(new List<GfxCell>(cell.Cells).GetEnumerator());
				}
			}
		}

		#endregion

		#region Selection

		internal void OnCellSelectedChanged(GfxCell cell)
		{
			if (_nSelectionEventsSuppressed > 0)
			{
				_bSelectionChangedPending = true;
				return;
			}
			if (SelectionChanged != null)
			{
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		private void SuppressSelectionEvents()
		{
			_nSelectionEventsSuppressed++;
		}

		private void ResumeSelectionEvents()
		{
			_nSelectionEventsSuppressed--;
			if (_nSelectionEventsSuppressed == 0 && _bSelectionChangedPending)
			{
				_bSelectionChangedPending = false;
				OnCellSelectedChanged(null);
			}
		}

		public void SelectCell(GfxCell cell, bool bSelect)
		{
			if (cell != null)
			{
				cell.Selected = bSelect;
			}
		}

		public void DeselectAll()
		{
			SuppressSelectionEvents();
			try
			{
				foreach (GfxCell cell in AllCells())
				{
					cell.Selected = false;
				}
			}
			finally
			{
				ResumeSelectionEvents();
			}
		}

		private static GfxCell SelectableCell(GfxCell cell)
		{
			for (GfxCell c = cell; c != null; c = c.Parent)
			{
				if (c.UserCanSelect && c.Enabled)
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Mouse selection: the editor's handler may take it over; otherwise a plain click selects only
		/// the cell, Ctrl toggles it (a selected cell leaves the selection on the click, see OnClick) and
		/// Shift adds it, and the cell gets the focus.
		/// </summary>
		private void SelectByMouse(GfxCell cell)
		{
			bool bShift = ((ModifierKeys | _keyModifiers) & Keys.Shift) != 0;
			bool bCtrl = ((ModifierKeys | _keyModifiers) & Keys.Control) != 0;
			if (cell != null && CellSelectionHandler != null
				&& CellSelectionHandler(_focusedCell, cell, bShift, bCtrl, GfxSelectionEvent.CellMouseDown))
			{
				return;
			}
			SuppressSelectionEvents();
			try
			{
				if (cell == null)
				{
					if (!bShift && !bCtrl)
					{
						DeselectAll();
						FocusedCell = null;
					}
					return;
				}
				if (bCtrl)
				{
					_cellToDeselectOnClick = cell.Selected ? cell : null;
					cell.Selected = true;
				}
				else if (bShift)
				{
					cell.Selected = true;
				}
				else
				{
					// the others leave the selection: a click on the only selected cell changes nothing
					foreach (GfxCell selected in SelectedCells)
					{
						selected.Selected = selected == cell;
					}
					cell.Selected = true;
				}
				FocusedCell = cell;
			}
			finally
			{
				ResumeSelectionEvents();
			}
		}

		#endregion

		#region Coordinates and hit test

		public Point PointToCanvas(Point ptClient)
		{
			Point scroll = AutoScrollPosition;
			return new Point((int)Math.Floor((ptClient.X - scroll.X) / _zoomFactor), (int)Math.Floor((ptClient.Y - scroll.Y) / _zoomFactor));
		}

		public Rectangle RectangleToCanvas(Rectangle rectClient)
		{
			Point scroll = AutoScrollPosition;
			int x = (int)Math.Floor((rectClient.X - scroll.X) / _zoomFactor);
			int y = (int)Math.Floor((rectClient.Y - scroll.Y) / _zoomFactor);
			int r = (int)Math.Ceiling((rectClient.Right - scroll.X) / _zoomFactor);
			int b = (int)Math.Ceiling((rectClient.Bottom - scroll.Y) / _zoomFactor);
			return Rectangle.FromLTRB(x, y, r, b);
		}

		public Rectangle RectangleToControl(Rectangle rectCanvas)
		{
			Point scroll = AutoScrollPosition;
			int x = (int)Math.Floor(rectCanvas.X * _zoomFactor) + scroll.X;
			int y = (int)Math.Floor(rectCanvas.Y * _zoomFactor) + scroll.Y;
			int r = (int)Math.Ceiling(rectCanvas.Right * _zoomFactor) + scroll.X;
			int b = (int)Math.Ceiling(rectCanvas.Bottom * _zoomFactor) + scroll.Y;
			return Rectangle.FromLTRB(x, y, r, b);
		}

		/// <summary>
		/// Converts a client point into a point relative to the cell's upper left corner.
		/// </summary>
		public Point PointToCell(GfxCell cell, Point ptClient)
		{
			Point p = PointToCanvas(ptClient);
			Point loc = cell.AbsoluteLocation;
			return new Point(p.X - loc.X, p.Y - loc.Y);
		}

		/// <summary>
		/// The deepest visible cell at a canvas point; later cells lie above earlier ones.
		/// </summary>
		private GfxCell HitTest(GfxCellCollection cells, Point ptCanvas)
		{
			for (int i = cells.Count - 1; i >= 0; i--)
			{
				GfxCell cell = cells[i];
				if (!cell.LocalVisible)
				{
					continue;
				}
				if (cell.HasCells)
				{
					GfxCell inner = HitTest(cell.Cells, ptCanvas);
					if (inner != null)
					{
						return inner;
					}
				}
				if (cell.AbsoluteBounds.Contains(ptCanvas))
				{
					return cell;
				}
			}
			return null;
		}

		/// <summary>
		/// All visible cells at a canvas point, the topmost (deepest, last painted) first.
		/// </summary>
		public GfxCellCollection GetAllCellsAt(Point ptCanvas)
		{
			GfxCellCollection result = new GfxCellCollection();
			CollectCellsAt(_cells, ptCanvas, result);
			return result;
		}

		private static void CollectCellsAt(GfxCellCollection cells, Point ptCanvas, GfxCellCollection result)
		{
			for (int i = cells.Count - 1; i >= 0; i--)
			{
				GfxCell cell = cells[i];
				if (!cell.LocalVisible)
				{
					continue;
				}
				if (cell.HasCells)
				{
					CollectCellsAt(cell.Cells, ptCanvas, result);
				}
				if (cell.AbsoluteBounds.Contains(ptCanvas))
				{
					result.Add(cell);
				}
			}
		}

		/// <summary>
		/// Scrolls so that the canvas rectangle is visible (its upper left corner first).
		/// </summary>
		public void EnsureVisible(Rectangle rectCanvas)
		{
			Rectangle r = RectangleToControl(rectCanvas);
			Rectangle client = ClientRectangle;
			Point scroll = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
			int x = scroll.X;
			int y = scroll.Y;
			if (r.Right > client.Right)
			{
				x += r.Right - client.Right;
			}
			if (r.Left - (x - scroll.X) < client.Left)
			{
				x = scroll.X + r.Left - client.Left;
			}
			if (r.Bottom > client.Bottom)
			{
				y += r.Bottom - client.Bottom;
			}
			if (r.Top - (y - scroll.Y) < client.Top)
			{
				y = scroll.Y + r.Top - client.Top;
			}
			if (x != scroll.X || y != scroll.Y)
			{
				AutoScrollPosition = new Point(Math.Max(0, x), Math.Max(0, y));
				Invalidate();
			}
		}

		#endregion

		#region Keyboard neighbours

		public GfxCell GetSelectableLeftNeighborCell(GfxCell cell)
		{
			return GetSelectableNeighborCell(cell, GfxDirection.Left);
		}

		public GfxCell GetSelectableRightNeighborCell(GfxCell cell)
		{
			return GetSelectableNeighborCell(cell, GfxDirection.Right);
		}

		public GfxCell GetSelectableTopNeighborCell(GfxCell cell)
		{
			return GetSelectableNeighborCell(cell, GfxDirection.Up);
		}

		public GfxCell GetSelectableBottomNeighborCell(GfxCell cell)
		{
			return GetSelectableNeighborCell(cell, GfxDirection.Down);
		}

		private static bool IsKeyboardSelectable(GfxCell cell)
		{
			return cell.UserCanSelect && cell.UserCanSelectByKeyboard && cell.Enabled && cell.Visible;
		}

		/// <summary>
		/// Asks the editor's neighbour handler first; otherwise takes the nearest keyboard-selectable
		/// cell in that direction, measured between cell centres with a penalty for sideways offset.
		/// </summary>
		private GfxCell GetSelectableNeighborCell(GfxCell cell, GfxDirection direction)
		{
			if (cell == null)
			{
				return null;
			}
			if (NeighborCellHandler != null)
			{
				GfxCell neighbor = NeighborCellHandler(cell, direction, false);
				if (neighbor != null)
				{
					return neighbor;
				}
			}
			Rectangle from = cell.AbsoluteBounds;
			Point c0 = new Point(from.Left + from.Width / 2, from.Top + from.Height / 2);
			GfxCell best = null;
			long bestDistance = long.MaxValue;
			foreach (GfxCell candidate in AllCells())
			{
				if (candidate == cell || !IsKeyboardSelectable(candidate))
				{
					continue;
				}
				Rectangle to = candidate.AbsoluteBounds;
				Point c1 = new Point(to.Left + to.Width / 2, to.Top + to.Height / 2);
				long along, across;
				switch (direction)
				{
					case GfxDirection.Left:
						along = c0.X - c1.X;
						across = c1.Y - c0.Y;
						break;
					case GfxDirection.Right:
						along = c1.X - c0.X;
						across = c1.Y - c0.Y;
						break;
					case GfxDirection.Up:
						along = c0.Y - c1.Y;
						across = c1.X - c0.X;
						break;
					default:
						along = c1.Y - c0.Y;
						across = c1.X - c0.X;
						break;
				}
				if (along <= 0)
				{
					continue;
				}
				long distance = along * along + 4 * across * across;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = candidate;
				}
			}
			return best;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Tab:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		#endregion

		protected override void OnKeyDown(KeyEventArgs e)
		{
			_keyModifiers = e.Modifiers;
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			_keyModifiers = e.Modifiers;
			base.OnKeyUp(e);
		}

		// Mono's drag and drop hands the drop target no key state: Ctrl (8) is passed on as the last key event left it.
		protected override void OnDragEnter(DragEventArgs e)
		{
			DragEventArgs withKeys = WithKeyState(e);
			base.OnDragEnter(withKeys);
			e.Effect = withKeys.Effect;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			DragEventArgs withKeys = WithKeyState(e);
			base.OnDragOver(withKeys);
			e.Effect = withKeys.Effect;
		}

		private DragEventArgs WithKeyState(DragEventArgs e)
		{
			return e.KeyState == 0 && (_keyModifiers & Keys.Control) != 0 ? new DragEventArgs(e.Data, 8, e.X, e.Y, e.AllowedEffect, e.Effect) : e;
		}

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused && !ContainsFocus)
			{
				Focus();
			}
			GfxCell hit = HitTest(_cells, PointToCanvas(e.Location));
			SetHoveredCell(hit);
			_mouseDownCell = hit;
			GfxCell selectable = SelectableCell(hit);
			_clickedCellWasFocused = selectable != null && selectable == _focusedCell ? selectable : null;
			_cellToDeselectOnClick = null;
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				if (!(e.Button == MouseButtons.Right && selectable != null && selectable.Selected))
				{
					SelectByMouse(selectable);
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			SetHoveredCell(HitTest(_cells, PointToCanvas(e.Location)));
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			SetHoveredCell(null);
			base.OnMouseLeave(e);
		}

		private void SetHoveredCell(GfxCell cell)
		{
			if (cell == _hoveredCell)
			{
				return;
			}
			GfxCell old = _hoveredCell;
			_hoveredCell = cell;
			if (old != null)
			{
				old.RaiseMouseLeave();
			}
			if (cell != null)
			{
				cell.RaiseMouseEnter();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			GfxCell cell = HitTest(_cells, PointToCanvas(e.Location));
			if (cell == null)
			{
				cell = _mouseDownCell;
			}
			if (cell != null)
			{
				cell.RaiseMouseUp(e);
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// A click goes to the cell pressed and released on (with its parents if it is not selectable),
		/// then to the Click subscribers of the control.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			GfxCell cell = CellOfClick(e);
			if (_cellToDeselectOnClick != null && SelectableCell(cell) == _cellToDeselectOnClick)
			{
				_cellToDeselectOnClick.Selected = false;
			}
			if (cell != null)
			{
				cell.RaiseClick(e);
			}
			base.OnClick(e);
			_clickedCellWasFocused = null;
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			GfxCell cell = CellOfClick(e);
			if (cell != null)
			{
				cell.RaiseDoubleClick(e);
			}
			base.OnDoubleClick(e);
		}

		private GfxCell CellOfClick(EventArgs e)
		{
			MouseEventArgs me = e as MouseEventArgs;
			if (me == null)
			{
				return _focusedCell;
			}
			GfxCell hit = HitTest(_cells, PointToCanvas(me.Location));
			if (hit == null || hit != _mouseDownCell)
			{
				return null;
			}
			return hit;
		}

		#endregion

		#region Painting and printing

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			GraphicsState state = e.Graphics.Save();
			Point scroll = AutoScrollPosition;
			e.Graphics.TranslateTransform(scroll.X, scroll.Y);
			e.Graphics.ScaleTransform(_zoomFactor, _zoomFactor);
			e.Graphics.SmoothingMode = SmoothingMode.None;
			Rectangle clip = RectangleToCanvas(e.ClipRectangle);
			clip.Inflate(2, 2);
			PaintCells(new PaintEventArgs(e.Graphics, clip));
			e.Graphics.Restore(state);
			if (PaintOverlay != null)
			{
				PaintOverlay(this, e);
			}
		}

		private void PaintCells(PaintEventArgs e)
		{
			for (int nLayer = 0; nLayer < 3; nLayer++)
			{
				for (int i = 0; i < _cells.Count; i++)
				{
					_cells[i].PaintLayer(nLayer, e);
				}
			}
		}

		/// <summary>
		/// Paints all cells into the given graphics, in canvas coordinates, limited to the part the
		/// graphics shows (its clip under its transform, e.g. a scaled page shows more of the canvas).
		/// </summary>
		public void Print(PaintEventArgs e)
		{
			PaintCells(new PaintEventArgs(e.Graphics, Rectangle.Ceiling(e.Graphics.VisibleClipBounds)));
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_focusedCell = null;
				_hoveredCell = null;
				_mouseDownCell = null;
			}
			base.Dispose(disposing);
		}
	}
}
