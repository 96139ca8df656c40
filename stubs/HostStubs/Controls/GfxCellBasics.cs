// Stand-in for the host's graphical cell controls (Controls.Controls): cell attributes, the cell collection, cell events and small enums.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
	public enum StandardCellAttributes
	{
		FORE_COLOR,
		BACK_COLOR,
		FONT
	}

	/// <summary>
	/// A set of named cell attributes (colours, font). Cells that use the set repaint when it changes.
	/// </summary>
	public class GfxCellAttributes
	{
		private readonly Dictionary<StandardCellAttributes, object> _values = new Dictionary<StandardCellAttributes, object>();

		public event EventHandler Changed;

		public GfxCellAttributes()
		{
		}

		public void Define(StandardCellAttributes attribute, object value)
		{
			this[attribute] = value;
		}

		public object this[StandardCellAttributes attribute]
		{
			get
			{
				object value;
				return _values.TryGetValue(attribute, out value) ? value : null;
			}
			set
			{
				_values[attribute] = value;
				if (Changed != null)
				{
					Changed(this, EventArgs.Empty);
				}
			}
		}
	}

	public class GfxCellEventArgs : EventArgs
	{
		public GfxCellEventArgs(GfxCell cell)
		{
			Cell = cell;
		}

		public GfxCell Cell { get; private set; }
	}

	public delegate void GfxCellEventHandler(object sender, GfxCellEventArgs e);

	public class GfxCellTextChangedEventArgs : EventArgs
	{
		public GfxCellTextChangedEventArgs(string stOldText, string stNewText)
		{
			OldText = stOldText;
			NewText = stNewText;
		}

		public string OldText { get; private set; }
		public string NewText { get; private set; }
	}

	public enum GfxDirection
	{
		Left,
		Right,
		Up,
		Down
	}

	public enum GfxSelectionEvent
	{
		CellMouseDown,
		Keyboard
	}

	public enum ClickAction
	{
		None,
		UpdateSelection,
		Select,
		ToggleBreakpoint,
		ToggleBookmark,
		ToggleTracepoint
	}

	public class ContentChangedEventArgs : EventArgs
	{
	}

	public interface IFlags
	{
		bool Negation { get; set; }
		bool Rtrig { get; set; }
		bool Ftrig { get; set; }
		bool Set { get; set; }
		bool Jump { get; set; }
		bool Return { get; set; }
	}

	/// <summary>
	/// The child cells of a cell or the top-level cells of a control. Adding a cell makes the owner its
	/// parent; a collection without owner (a search result) only lists cells.
	/// </summary>
	public class GfxCellCollection : Collection<GfxCell>
	{
		private readonly GfxCell _ownerCell;
		private readonly GfxEdControl _ownerControl;

		public GfxCellCollection()
		{
		}

		internal GfxCellCollection(GfxCell ownerCell)
		{
			_ownerCell = ownerCell;
		}

		internal GfxCellCollection(GfxEdControl ownerControl)
		{
			_ownerControl = ownerControl;
		}

		private bool Owned
		{
			get { return _ownerCell != null || _ownerControl != null; }
		}

		protected override void InsertItem(int index, GfxCell item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (Owned)
			{
				// A cell lives in one collection only: it leaves its old place first.
				GfxCellCollection old = item.Parent != null ? item.Parent.Cells : (item.OwnerControl != null ? item.OwnerControl.Cells : null);
				if (old != null)
				{
					int nOldIndex = old.IndexOf(item);
					old.Remove(item);
					if (old == this && nOldIndex >= 0 && nOldIndex < index)
					{
						index--;
					}
				}
			}
			base.InsertItem(index, item);
			if (Owned)
			{
				Attach(item);
			}
		}

		protected override void RemoveItem(int index)
		{
			GfxCell item = this[index];
			base.RemoveItem(index);
			if (Owned)
			{
				Detach(item);
			}
		}

		protected override void SetItem(int index, GfxCell item)
		{
			GfxCell old = this[index];
			base.SetItem(index, item);
			if (Owned)
			{
				Detach(old);
				Attach(item);
				if (_ownerControl != null)
				{
					_ownerControl.OnCellReplaced(item);
				}
			}
		}

		protected override void ClearItems()
		{
			List<GfxCell> old = new List<GfxCell>(this);
			base.ClearItems();
			if (Owned)
			{
				foreach (GfxCell cell in old)
				{
					Detach(cell);
				}
			}
		}

		private void Attach(GfxCell cell)
		{
			GfxEdControl control = _ownerControl != null ? _ownerControl : _ownerCell.Control;
			cell.SetOwner(_ownerCell, _ownerControl);
			if (_ownerCell != null)
			{
				_ownerCell.RaiseCellAdded(cell);
			}
			if (control != null)
			{
				control.OnCellAttached(cell);
			}
		}

		private void Detach(GfxCell cell)
		{
			GfxEdControl control = cell.Control;
			if (control != null)
			{
				control.OnCellDetaching(cell);
			}
			// A removed cell still knows the control it was shown on: a cell whose network is rebuilt
			// while its edit ends goes on using its control (NWLTextCell.EditorUserInputCallback).
			cell.SetOwner(null, control);
			if (_ownerCell != null)
			{
				_ownerCell.RaiseCellRemoved(cell);
			}
			if (control != null)
			{
				control.OnCellDetached(cell);
			}
		}
	}
}
