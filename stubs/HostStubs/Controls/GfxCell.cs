// Stand-in for the host's graphical cell controls (Controls.Controls): GfxCell, the base of every picture cell on a GfxEdControl.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// A rectangular picture element. Location is relative to the parent cell (or to the canvas for
	/// top-level cells); AbsoluteBounds are canvas coordinates, in which the cell paints itself.
	/// </summary>
	public class GfxCell : PELTELOR.ElreVia.Core.Cell, IDisposable
	{
		private GfxCell _parent;
		private GfxEdControl _ownerControl;
		private GfxCellCollection _cells;
		private GfxCellAttributes _attributes;
		private Point _location;
		private Size _size;
		private string _stText = string.Empty;
		private bool _bSelected;
		private bool _bLocalVisible = true;
		private bool _bEnabled = true;
		private Color? _foreColor;
		private Color? _backColor;
		private Font _font;

		public event EventHandler<GfxCellTextChangedEventArgs> TextChanged;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event GfxCellEventHandler CellAdded;
		public event GfxCellEventHandler CellRemoved;

		public GfxCell()
		{
		}

		public GfxCell(GfxCellAttributes attributes)
		{
			Attributes = attributes;
		}

		#region Tree

		public new GfxCell Parent
		{
			get { return _parent; }
		}

		protected override PELTELOR.ElreVia.Core.Cell ParentCell
		{
			get { return _parent; }
		}

		internal GfxEdControl OwnerControl
		{
			get { return _ownerControl; }
		}

		public GfxEdControl Control
		{
			get { return _parent != null ? _parent.Control : _ownerControl; }
		}

		public GfxCell TopLevelParent
		{
			get
			{
				GfxCell cell = this;
				while (cell._parent != null)
				{
					cell = cell._parent;
				}
				return cell;
			}
		}

		public GfxCellCollection Cells
		{
			get
			{
				if (_cells == null)
				{
					_cells = new GfxCellCollection(this);
				}
				return _cells;
			}
		}

		internal bool HasCells
		{
			get { return _cells != null && _cells.Count > 0; }
		}

		internal void SetOwner(GfxCell parent, GfxEdControl control)
		{
			_parent = parent;
			_ownerControl = control;
		}

		internal void RaiseCellAdded(GfxCell cell)
		{
			if (CellAdded != null)
			{
				CellAdded(this, new GfxCellEventArgs(cell));
			}
			Invalidate();
		}

		internal void RaiseCellRemoved(GfxCell cell)
		{
			if (CellRemoved != null)
			{
				CellRemoved(this, new GfxCellEventArgs(cell));
			}
			Invalidate();
		}

		#endregion

		#region Geometry

		public Point Location
		{
			get { return _location; }
			set
			{
				if (_location != value)
				{
					Invalidate();
					_location = value;
					OnLayoutChanged();
				}
			}
		}

		public Size Size
		{
			get { return _size; }
			set
			{
				if (_size != value)
				{
					Invalidate();
					_size = value;
					OnLayoutChanged();
				}
			}
		}

		public Rectangle Bounds
		{
			get { return new Rectangle(_location, _size); }
			set
			{
				Location = value.Location;
				Size = value.Size;
			}
		}

		public int Left
		{
			get { return _location.X; }
		}

		public int Top
		{
			get { return _location.Y; }
		}

		public override int Right
		{
			get { return _location.X + _size.Width; }
		}

		public int Bottom
		{
			get { return _location.Y + _size.Height; }
		}

		public int Width
		{
			get { return _size.Width; }
			set { Size = new Size(value, _size.Height); }
		}

		public int Height
		{
			get { return _size.Height; }
			set { Size = new Size(_size.Width, value); }
		}

		public Point AbsoluteLocation
		{
			get
			{
				if (_parent == null)
				{
					return _location;
				}
				Point p = _parent.AbsoluteLocation;
				p.Offset(_location);
				return p;
			}
		}

		public Rectangle AbsoluteBounds
		{
			get { return new Rectangle(AbsoluteLocation, _size); }
		}

		/// <summary>
		/// The area the cell paints into, relative to the cell's own location (the plug-in's cells
		/// override it that way); the control invalidates and clips with it, see PaintArea.
		/// </summary>
		public virtual Rectangle DisplayRectangle
		{
			get { return new Rectangle(Point.Empty, _size); }
		}

		/// <summary>The cell's bounds and its display rectangle, in canvas coordinates.</summary>
		private Rectangle PaintArea
		{
			get
			{
				Rectangle display = DisplayRectangle;
				display.Offset(AbsoluteLocation);
				return display.IsEmpty ? AbsoluteBounds : Rectangle.Union(display, AbsoluteBounds);
			}
		}

		public virtual Size PreferredSize
		{
			get
			{
				GfxEdControl control = Control;
				if (control == null || !control.IsHandleCreated)
				{
					using (Bitmap bitmap = new Bitmap(1, 1))
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						return GetPreferredSize(g);
					}
				}
				using (Graphics g = control.CreateGraphics())
				{
					return GetPreferredSize(g);
				}
			}
		}

		public virtual Size GetPreferredSize(Graphics measurementGraphics)
		{
			return _size;
		}

		private void OnLayoutChanged()
		{
			Invalidate();
			GfxEdControl control = Control;
			if (control != null)
			{
				control.OnCellLayoutChanged(this);
			}
		}

		#endregion

		#region Attributes and appearance

		public GfxCellAttributes Attributes
		{
			get { return _attributes; }
			set
			{
				if (_attributes != null)
				{
					_attributes.Changed -= OnAttributesChanged;
				}
				_attributes = value;
				if (_attributes != null)
				{
					_attributes.Changed += OnAttributesChanged;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Stops repainting on changes of the current attributes object.
		/// </summary>
		public void DetachAttributesChangedHandler()
		{
			if (_attributes != null)
			{
				_attributes.Changed -= OnAttributesChanged;
			}
		}

		private void OnAttributesChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		private object GetAttribute(StandardCellAttributes attribute)
		{
			for (GfxCell cell = this; cell != null; cell = cell._parent)
			{
				if (cell._attributes != null && cell._attributes[attribute] != null)
				{
					return cell._attributes[attribute];
				}
			}
			return null;
		}

		public Color ForeColor
		{
			get
			{
				if (_foreColor.HasValue)
				{
					return _foreColor.Value;
				}
				object value = GetAttribute(StandardCellAttributes.FORE_COLOR);
				if (value is Color)
				{
					return (Color)value;
				}
				return Control != null ? Control.ForeColor : SystemColors.WindowText;
			}
			set
			{
				_foreColor = value;
				Invalidate();
			}
		}

		public Color BackColor
		{
			get
			{
				if (_backColor.HasValue)
				{
					return _backColor.Value;
				}
				object value = GetAttribute(StandardCellAttributes.BACK_COLOR);
				if (value is Color)
				{
					return (Color)value;
				}
				return Color.Transparent;
			}
			set
			{
				_backColor = value;
				Invalidate();
			}
		}

		public Font Font
		{
			get
			{
				if (_font != null)
				{
					return _font;
				}
				Font font = GetAttribute(StandardCellAttributes.FONT) as Font;
				if (font != null)
				{
					return font;
				}
				return Control != null ? Control.Font : SystemFonts.DefaultFont;
			}
			set
			{
				_font = value;
				Invalidate();
			}
		}

		public string Text
		{
			get { return _stText; }
			set
			{
				string stNew = value ?? string.Empty;
				if (stNew != _stText)
				{
					string stOld = _stText;
					_stText = stNew;
					Invalidate();
					if (TextChanged != null)
					{
						TextChanged(this, new GfxCellTextChangedEventArgs(stOld, stNew));
					}
				}
			}
		}

		public object Tag { get; set; }

		#endregion

		#region State

		public bool Selected
		{
			get { return _bSelected; }
			set
			{
				if (_bSelected != value)
				{
					_bSelected = value;
					Invalidate();
					if (Control != null)
					{
						Control.OnCellSelectedChanged(this);
					}
				}
			}
		}

		public bool Focused
		{
			get { return Control != null && Control.FocusedCell == this; }
		}

		public bool Focus()
		{
			GfxEdControl control = Control;
			if (control == null || !Visible || !Enabled)
			{
				return false;
			}
			control.FocusedCell = this;
			return control.FocusedCell == this;
		}

		/// <summary>
		/// The cell's own visibility, regardless of its parents.
		/// </summary>
		public bool LocalVisible
		{
			get { return _bLocalVisible; }
			set
			{
				if (_bLocalVisible != value)
				{
					_bLocalVisible = value;
					Invalidate();
					OnLayoutChanged();
				}
			}
		}

		public bool Visible
		{
			get { return _bLocalVisible && (_parent == null || _parent.Visible); }
			set { LocalVisible = value; }
		}

		public bool Enabled
		{
			get { return _bEnabled && (_parent == null || _parent.Enabled); }
			set
			{
				_bEnabled = value;
				Invalidate();
			}
		}

		public virtual bool UserCanSelect
		{
			get { return true; }
		}

		public virtual bool UserCanSelectByKeyboard
		{
			get { return true; }
		}

		public virtual bool UserCanMove
		{
			get { return true; }
		}

		public virtual bool UserCanResize
		{
			get { return false; }
		}

		#endregion

		#region Painting

		protected virtual void OnPaintBelowCellLayer(PaintEventArgs e)
		{
		}

		protected virtual void OnPaintCellLayer(PaintEventArgs e)
		{
		}

		protected virtual void OnPaintAboveCellLayer(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Paints one layer (0 below, 1 cell, 2 above) of this cell and then of its children.
		/// </summary>
		internal void PaintLayer(int nLayer, PaintEventArgs e)
		{
			if (!_bLocalVisible)
			{
				return;
			}
			Rectangle display = PaintArea;
			display.Inflate(2, 2);
			if (display.IntersectsWith(e.ClipRectangle) || HasCells)
			{
				switch (nLayer)
				{
					case 0:
						OnPaintBelowCellLayer(e);
						break;
					case 1:
						OnPaintCellLayer(e);
						break;
					default:
						OnPaintAboveCellLayer(e);
						break;
				}
			}
			if (_cells != null)
			{
				for (int i = 0; i < _cells.Count; i++)
				{
					_cells[i].PaintLayer(nLayer, e);
				}
			}
		}

		public void Invalidate()
		{
			GfxEdControl control = Control;
			if (control != null)
			{
				Rectangle r = PaintArea;
				control.InvalidateCanvas(r);
			}
		}

		public void Update()
		{
			GfxEdControl control = Control;
			if (control != null)
			{
				control.Update();
			}
		}

		#endregion

		#region Events called by the control

		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
			{
				Click(this, e);
			}
		}

		protected virtual void OnDoubleClick(EventArgs e)
		{
			if (DoubleClick != null)
			{
				DoubleClick(this, e);
			}
		}

		protected virtual void OnGotFocus(EventArgs e)
		{
			Invalidate();
		}

		protected virtual void OnLostFocus(EventArgs e)
		{
			Invalidate();
		}

		protected virtual void OnMouseEnter(EventArgs e)
		{
		}

		protected virtual void OnMouseLeave(EventArgs e)
		{
		}

		protected virtual void OnMouseUp(MouseEventArgs e)
		{
		}

		internal void RaiseClick(EventArgs e)
		{
			OnClick(e);
		}

		internal void RaiseDoubleClick(EventArgs e)
		{
			OnDoubleClick(e);
		}

		internal void RaiseGotFocus()
		{
			OnGotFocus(EventArgs.Empty);
		}

		internal void RaiseLostFocus()
		{
			OnLostFocus(EventArgs.Empty);
		}

		internal void RaiseMouseEnter()
		{
			OnMouseEnter(EventArgs.Empty);
		}

		internal void RaiseMouseLeave()
		{
			OnMouseLeave(EventArgs.Empty);
		}

		internal void RaiseMouseUp(MouseEventArgs e)
		{
			OnMouseUp(e);
		}

		#endregion

		/// <summary>
		/// Name/value pairs describing the cell for UI automation.
		/// </summary>
		public virtual Dictionary<string, string> GetSerializedRepresentation()
		{
			Dictionary<string, string> representation = new Dictionary<string, string>();
			representation["Type"] = GetType().Name;
			representation["Text"] = _stText;
			representation["Bounds"] = AbsoluteBounds.ToString();
			return representation;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_cells != null)
				{
					foreach (GfxCell cell in new List<GfxCell>(_cells))
					{
						cell.Dispose();
					}
				}
				DetachAttributesChangedHandler();
			}
		}
	}
}
