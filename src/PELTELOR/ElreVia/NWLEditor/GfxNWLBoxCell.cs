/*
 * Draws a box cell in the network editor with an optional image and a colored outline for its
 * modification state. While a drag is under way it also draws a drop label centered on the cell.
 * Drops are accepted only inside the cell. They can be toolbox boxes other than the conversion
 * box, the input item when the cell is extensible, or ordinary box-tree boxes. PaintDropPositions
 * computes and stores the label rectangle, and Contains and GetDropPosition hit-test against that
 * stored rectangle, so drop hit-testing only works after the label has been painted.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class GfxNWLBoxCell : BaseNWLBoxCell, IOnlineValue, INWLDragCell, INWLDropCell, IModificationCell
	{
		/// <summary>
		/// Label rectangle in absolute coordinates, set only in PaintDropPositions; while it is
		/// still empty, Contains returns false for every point.
		/// </summary>
		private Rectangle _rDropLabel;
		private bool _bExtensible;
		private bool _bCanUpdate;
		private Image _image;
		/// <summary>
		/// Offset and size of the image relative to AbsoluteLocation, not absolute coordinates.
		/// </summary>
		private Rectangle _rImageLocation;
		private INWLOnlineValue _onlineValue;

		private bool _bAdded;
		private bool _bDeleted;
		private bool _bChanged;
		private bool _bAccepted;

		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer(e);
			if(_image != null)
			{
				e.Graphics.DrawImage(_image, AbsoluteLocation.X + _rImageLocation.X, AbsoluteLocation.Y + _rImageLocation.Y, _rImageLocation.Width, _rImageLocation.Height);
			}
			// The top-level cell holds the object being dragged and the pointer; if this cell is
			// not under a GfxNetworkCell, the next line dereferences null.
			GfxNetworkCell gfxNetworkCell = TopLevelParent as GfxNetworkCell;
			Debug.Assert(gfxNetworkCell != null);
			if(gfxNetworkCell.DropObject != null)
			{
				PaintDropPositions(e, gfxNetworkCell.DropObject, gfxNetworkCell.DropPoint);
			}
		}
		public bool Extensible
		{
			get
			{
				return _bExtensible;
			}
			set
			{
				_bExtensible = value;
			}
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);
			Color outlineColor = Color.Transparent;
			// Only one color is drawn, chosen in the order added, deleted, changed, accepted, so a
			// cell both added and changed shows green.
			if(_bAdded){ outlineColor = Color.Green; }
			else if(_bDeleted){ outlineColor = Color.Blue; }
			else if(_bChanged){ outlineColor = Color.Red; }
			else if(_bAccepted){ outlineColor = Color.Gold; }
			if(outlineColor != Color.Transparent)
			{
				Rectangle outlineRect = AbsoluteBounds;
				// Growing by one pixel on each side puts the thick outline just outside the cell
				// bounds.
				outlineRect.Inflate(1, 1);
				Pen pen = PaintObjects.GetThickPen(outlineColor);
				e.Graphics.DrawRectangle(pen, outlineRect);
			}
		}
		public bool CanUpdate
		{
			get
			{
				return _bCanUpdate;
			}
			set
			{
				_bCanUpdate = value;
			}
		}
		public Image Image
		{
			get
			{
				return _image;
			}
			set
			{
				_image = value;
			}
		}
		public Rectangle ImageLocation
		{
			get
			{
				return _rImageLocation;
			}
			set
			{
				_rImageLocation = value;
			}
		}
		/// <summary>
		/// Returns Inside only when the object is acceptable and p lies within the drop label, not
		/// merely within the cell.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if(objectToDrop == null)
			{
				return Pos.None;
			}
			else if(AcceptDropAt(objectToDrop, Pos.Inside) && Contains(Pos.Inside, p, out Rectangle rectangle))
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
			if(o != null)
			{
				if(o is IToolBoxItem)
				{
					// An IToolBoxItem that is not an NWLToolBoxItem is rejected.
					NWLToolBoxItem tbi = o as NWLToolBoxItem;
					if(tbi == null)
					{
						return false;
					}
					if(pos == Pos.Inside && _bExtensible && tbi == NWLToolBoxItem.Input)
					{
						return true;
					}
					if(pos == Pos.Inside && tbi.IsBox && tbi != NWLToolBoxItem.ConversionBox)
					{
						return true;
					}
				}
				else if(o is IBoxTreeBox4)
				{
					IBoxTreeBox4 boxtree = o as IBoxTreeBox4;
					// A long Tag packs an element position and sub-element; a box whose id equals
					// the item id taken from that element position is rejected.
					if(Tag is long)
					{
						long lPosElement;
						short sPosSubElement;
						PositionHelper.SplitPosition((long)Tag, out lPosElement, out sPosSubElement);
						if(NWLElementPosition.GetItemId(lPosElement) == ((INWLItem)boxtree).Id)
						{
							return false;
						}
					}
					if(pos == Pos.Inside && boxtree.Ordinary)
					{
						return true;
					}
				}
			}
			return false;
		}
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			if(AcceptDropAt(dropObj, Pos.Inside))
			{
				string stDropLabelInside = Common.s_stReplace;
				// Dragging the input item shows the append label; everything else shows the
				// replace label.
				if(dropObj == ((NWLToolBoxItem)NWLToolBoxItem.Input))
				{
					stDropLabelInside = Common.s_stAppendInput;
				}
				SizeF size = e.Graphics.MeasureString(stDropLabelInside, Font);
				// Centers the label: with bounds from x=100 to x=300 and text 60 wide, left is
				// (400-60)/2 = 170.
				_rDropLabel = new Rectangle((AbsoluteBounds.Left + AbsoluteBounds.Right - (int)size.Width) / 2, (AbsoluteBounds.Bottom + AbsoluteBounds.Top - (int)size.Height) / 2, (int)size.Width, (int)size.Height);
				// Text inset from the label corner; it grows with the extra inflation below so the
				// text keeps the same margin.
				int num = 1;
				// Uses the label just computed above, before either inflation is applied.
				bool containsDropPoint = Contains(Pos.Inside, dropPoint, out Rectangle r);
				Brush brush = Brushes.LightGray;
				_rDropLabel.Inflate(1, 1);
				if(containsDropPoint)
				{
					_rDropLabel.Inflate(1, 1);
					num++;
					brush = Brushes.LightGreen;
				}
				e.Graphics.FillRectangle(brush, _rDropLabel);
				e.Graphics.DrawString(stDropLabelInside, Font, Brushes.Black, _rDropLabel.Left + num, _rDropLabel.Top + num);
				e.Graphics.DrawRectangle(Pens.Black, _rDropLabel);
			}
		}
		/// <summary>
		/// Always None; assignments are ignored.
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
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			if(position == Pos.Inside)
			{
				r = _rDropLabel;
				return _rDropLabel.Contains(p);
			}
			r = new Rectangle(0, 0, 0, 0);
			return false;
		}
		/// <summary>
		/// A drag may start anywhere in the cell, unlike drops, which need the label.
		/// </summary>
		public bool CanBeginDrag(Point p)
		{
			return AbsoluteBounds.Contains(p);
		}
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

		public bool Added
		{
			get
			{
				return _bAdded;
			}

			set
			{
				_bAdded = value;
			}
		}
		public bool Deleted
		{
			get
			{
				return _bDeleted;
			}

			set
			{
				_bDeleted = value;
			}
		}
		public bool Changed
		{
			get
			{
				return _bChanged;
			}

			set
			{
				_bChanged = value;
			}
		}
		public bool Accepted
		{
			get
			{
				return _bAccepted;
			}

			set
			{
				_bAccepted = value;
			}
		}
		/// <summary>
		/// These three flags always read false and ignore writes; only the four above change the
		/// outline.
		/// </summary>
		public bool DeletedAfter
		{
			get { return false; }
			set { }
		}
		public bool DeletedBefore
		{
			get { return false; }
			set { }
		}
		public bool Inserted
		{
			get { return false; }
			set { }
		}
	}
}
