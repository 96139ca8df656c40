/*
 * Paints an empty target cell in the network editor that accepts toolbox drops anywhere within its
 * bounds. The fill reflects selection, hover and focus. While a drag is under way it adds a gray
 * overlay, which turns green under the pointer. Drops are accepted only inside and only from
 * NWLToolBoxItem instances. The top-level network cell must not be read-only, and the item must be
 * a contact, coil, branch, jump, return or box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class GfxNWLDropTargetCell : BaseNWLCell, INWLDropCell
	{
		/// <summary>
		/// Local coordinates starting at the origin, sized to the cell.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}
		public override Size PreferredSize
		{
			get
			{
				return (base.Size);
			}
		}
		public override bool UserCanMove
		{
			get
			{
				return (false);
			}
		}
		public override bool UserCanResize
		{
			get
			{
				return (false);
			}
		}
		public override bool UserCanSelect
		{
			get
			{
				return (true);
			}
		}
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);
			// Selection uses a pink fill with a darker border; otherwise the border is dark gray.
			Color backBrushColor = (Selected ? Color.FromArgb(247, 226, 234) : BackColor);
			Color backColor = Selected ? ControlPaint.Dark(backBrushColor) : Color.DarkGray;
			e.Graphics.FillRectangle(PaintObjects.GetBrush(backBrushColor), AbsoluteBounds);
			e.Graphics.DrawRectangle(PaintObjects.GetPen(backColor), AbsoluteBounds);
			// When this cell is under the mouse, a light gray fill covers the background drawn
			// above.
			if(Control.Parent is NWLEditor && ((NWLEditor)Control.Parent).CellUnderMouse == this)
			{
				Rectangle r = AbsoluteBounds;
				e.Graphics.FillRectangle(Brushes.LightGray, r);
			}
			if(Focused)
			{
				Rectangle rect = AbsoluteBounds;
				rect.Inflate(-1, -1);
				// Shrinking by one and then growing width and height by one: bounds 10,10,40,20
				// become 11,11,39,19.
				rect.Height++;
				rect.Width++;
				ControlPaint.DrawFocusRectangle(e.Graphics, rect, backColor, backBrushColor);
			}
			GfxNetworkCell gfxNetworkCell = TopLevelParent as GfxNetworkCell;
			Debug.Assert(gfxNetworkCell != null);
			if(gfxNetworkCell.DropObject != null)
			{
				PaintDropPositions(e, gfxNetworkCell.DropObject, gfxNetworkCell.DropPoint);
			}
		}
		public Pos GetDropPosition(object o, Point p)
		{
			if(o == null)
			{
				return Pos.None;
			}
			else if(AcceptDropAt(o, Pos.Inside) && Contains(Pos.Inside, p, out Rectangle rectangle))
			{
				return Pos.Inside;
			}
			else
			{
				return Pos.None;
			}
		}
		public bool AcceptDropAt(object o, Pos pos)
		{
			if(o != null && o is IToolBoxItem)
			{
				NWLToolBoxItem tbi = o as NWLToolBoxItem;
				if(tbi == null)
				{
					return false;
				}
				// Read-only networks reject every drop.
				if(pos == Pos.Inside && !(TopLevelParent as GfxNetworkCell).ReadOnly)
				{
					if(tbi == NWLToolBoxItem.Contact ||
							tbi == NWLToolBoxItem.ContactNegated ||
							tbi.IsBox ||
							tbi == NWLToolBoxItem.Coil||
							tbi == NWLToolBoxItem.CoilSet ||
							tbi == NWLToolBoxItem.CoilReset ||
							tbi == NWLToolBoxItem.Branch ||
							tbi == NWLToolBoxItem.LDBranch ||
							tbi == NWLToolBoxItem.Jump ||
							tbi == NWLToolBoxItem.Return)
					{
						return true;
					}
				}
			}
			return false;
		}
		public Pos HiddenInsertion
		{
			get
			{
				return Pos.None;
			}
			set { }
		}
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			if(AcceptDropAt(dropObj, Pos.Inside))
			{
				// Here the hit area is the whole cell, so the overlay covers all of it.
				bool containsDropPoint = Contains(Pos.Inside, dropPoint, out Rectangle r);
				if(containsDropPoint)
				{
					// Only the local copy grows; the cell bounds are unchanged.
					r.Inflate(1, 1);
				}
				Brush brush = Brushes.LightGray;
				if(containsDropPoint)
				{
					brush = Brushes.LightGreen;
				}
				e.Graphics.FillRectangle(brush, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
		}
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			if(position == Pos.Inside)
			{
				r = AbsoluteBounds;
				return r.Contains(p);
			}
			r = new Rectangle(0, 0, 0, 0);
			return false;
		}
	}
}
