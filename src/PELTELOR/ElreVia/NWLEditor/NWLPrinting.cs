using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
	#region classes

	/// <summary>
	/// Container class for the pin groups of one EN/ENO box.
	/// </summary>
	class BoxPinGroups : System.Collections.IEnumerable
	{
		#region ctor

		public BoxPinGroups(PrimaryPinGroup primaryPinGroup)
		{
			_pinGroups.Add(primaryPinGroup);
		}

		#endregion ctor

		#region methods

		/// <summary>
		/// Add the given pin group.
		/// </summary>
		/// <param name="pinGroup"></param>
		public void AddPinGroup(IPinGroup pinGroup)
		{
			if (pinGroup is PrimaryPinGroup && PrimaryPinGroup != null)
				throw new InvalidOperationException("Primary box pin group exists already");
			if (GetPinGroup(pinGroup.Name) != null)
				throw new InvalidOperationException(string.Format("The {0} box pin group with exists already",
					pinGroup.Name));
			_pinGroups.Add(pinGroup);
		}

		/// <summary>
		/// Get all groups.
		/// </summary>
		public System.Collections.Generic.IEnumerable<IPinGroup> AllPinGroups { get { return _pinGroups; }}

		/// <summary>
		/// Get all named groups.
		/// </summary>
		public System.Collections.Generic.IEnumerable<IPinGroup> NamedPinGroups { get { return _pinGroups.OfType<NamedPinGroup>(); }}

		/// <summary>
		/// Get the primary pin group (there can be only one).
		/// </summary>
		public PrimaryPinGroup PrimaryPinGroup { get { return _pinGroups.OfType<PrimaryPinGroup>().FirstOrDefault(); } }

		/// <summary>
		/// Get a group by name or null if none exists with the given name.
		/// </summary>
		/// <param name="stName"></param>
		/// <returns></returns>
		public NamedPinGroup GetPinGroup(string stName)
		{
			return _pinGroups.OfType<NamedPinGroup>().FirstOrDefault(pg => pg.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Calculate and return the total height of all groups.
		/// </summary>
		public int TotalHeight
		{
			get { return _pinGroups.Sum(p => p.TotalHeight); }
		}

		/// <summary>
		/// Calculate and return the total width of all boxes (e.g., the max of all contained pin groups).
		/// </summary>
		public int TotalWidth
		{
			get { return _pinGroups.Max(p => p.TotalWidth); }
		}

		/// <summary>
		/// Remove the given pin group.
		/// </summary>
		/// <param name="pinGroup"></param>
		public void RemovePinGroup(NamedPinGroup pinGroup)
		{
			_pinGroups.Remove(pinGroup);
		}

		/// <summary>
		/// Remove the pin group with the given name.
		/// </summary>
		/// <param name="stName"></param>
		public void RemovePinGroup(string stName)
		{
			NamedPinGroup pinGroup = GetPinGroup(stName);
			if (pinGroup != null)
				RemovePinGroup(pinGroup);
		}

		/// <summary>
		/// Remove all groups.
		/// </summary>
		/// <remarks>Use with care!</remarks>
		public void RemoveAllGroups()
		{
			_pinGroups.Clear();
		}

		/// <summary>
		/// Retrieves the item at position n, the list order is not to modify (order is fix).
		/// </summary>
		public IPinGroup this[int n] { get { return _pinGroups[n]; } }

		#region IEnumerable implementations

		public IEnumerator GetEnumerator()
		{
			return _pinGroups.GetEnumerator();
		}

		#endregion IEnumerable implementations

		#endregion  methods

		#region properties

		/// <summary>
		/// Get the first main output pin.
		/// </summary>
		public OutputPin MainOutput
		{
			get { return _pinGroups.SelectMany(pg => pg.OutputPins).FirstOrDefault(p => p.MainOutputPin); }
		}

		/// <summary>
		/// Find the pin with the given name (search all groups).
		/// </summary>
		/// <param name="stName"></param>
		/// <returns></returns>
		public AbstractPin FindPinByName(string stName)
		{
			AbstractPin pin = null;
			IPinGroup pg = _pinGroups.FirstOrDefault(g => g.HasPin(stName));
			if(pg != null)
				pin = pg.GetPin(stName);
			return pin;
		}
		#endregion  properties

		#region fields

		/// <summary>
		/// All groups.
		/// </summary>
		LList<IPinGroup> _pinGroups = new LList<IPinGroup>();
		#endregion  fields

	}

	#region EventHandlerArgs

	/// <summary>
	/// Argument class for <see cref="BoxPinGroup"/> specific events.
	/// </summary>
	public class BoxPinGroupEventArgs : EventArgs
	{
		#region ctor

		public BoxPinGroupEventArgs(long lIdBox, string stGroupName, GroupState newState)
		{
			_lIdBox = lIdBox;
			_stGroupName = stGroupName;
			_newState = newState;
		}

		#endregion  ctor

		#region properties

		/// <summary>
		/// The id of the EN/ENO box that contains the group.
		/// </summary>
		public long BoxId { get { return _lIdBox; } }

		/// <summary>
		/// The name of the <see cref="BoxPinGroup"/>.
		/// </summary>
		public string Name { get { return _stGroupName; } }

		/// <summary>
		/// The new state of the <see cref="BoxPinGroup"/>.
		/// </summary>
		public GroupState State { get { return _newState; } }

		#endregion  properties

		#region fields

		/// <summary>
		/// The id of the EN/ENO box that contains the pin group. 
		/// </summary>
		private long _lIdBox;
		/// <summary>
		/// The name of the affected <see cref="BoxPinGroup"/>.
		/// </summary>
		private string _stGroupName;
		/// <summary>
		/// The new state of the box pin group.
		/// </summary>
		private GroupState _newState;
		#endregion  fields


	}
	#endregion EventHandlerArgs


	/// <summary>
	/// Printing of graphical edit control.
	/// </summary>
	public class GfxEdPrintNWL
	{
		/// <summary>
		/// Create printing from control.
		/// </summary>
		public GfxEdPrintNWL(PELTELOR.ElreVia.Controls.Controls.GfxEdControl control)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			_control = control;
		}


		/// <summary>
		/// Get total number of horizontal and vertical pages.
		/// </summary>
		public void GetPageCount(System.Drawing.Rectangle firstPageRect, System.Drawing.Rectangle subsequentPageRect, out int nHorzPages, out int nVertPages)
		{
			// Start from the extreme values so the first visible cell sets both corners; with no
			// visible cell the corners stay at MaxValue and MinValue and the differences below
			// overflow.
			Point ptLeftTop = new Point(Int32.MaxValue, Int32.MaxValue);
			Point ptRightBottom = new Point(Int32.MinValue, Int32.MinValue);
			CalculateBounds(_control.Cells, ref ptLeftTop, ref ptRightBottom);
			// One column per whole page width plus one for the remainder; an exact multiple still
			// adds a column. Example: content 1700 wide on 800 wide pages gives 1700/800+1 = 3.
			nHorzPages = (ptRightBottom.X - ptLeftTop.X) / firstPageRect.Width + 1; 
			// The first page holds firstPageRect.Height and every later page
			// subsequentPageRect.Height, so the rows are one for the first page plus the further
			// pages of the rest, rounded up. Example: content 2500 high, first
			// 1000, later 800 gives ceil((2500-1000)/800)+1 = 3.
			int nRestHeight = ptRightBottom.Y - ptLeftTop.Y - firstPageRect.Height;
			nVertPages = nRestHeight <= 0 ? 1 : (nRestHeight + subsequentPageRect.Height - 1) / subsequentPageRect.Height + 1;
		}

		
		/// <summary>
		/// Print procedure.
		/// </summary>
		/// <param name="g">Graphics where printing should occur.</param>
		/// <param name="pageRect">This page rectangle.</param>
		/// <param name="consumedHeight">Out parameter receiving the consumed height on that page.</param>
		/// <returns>True if another page has to be printed, otherwise false.</returns>
		public bool PrintPage(System.Drawing.Graphics g, System.Drawing.Rectangle pageRect, out int consumedHeight)
		{
			return PrintPage(g, pageRect, 1.0f, out consumedHeight);
		}


		/// <summary>
		/// Print procedure.
		/// </summary>
		public bool PrintPage(System.Drawing.Graphics g, System.Drawing.Rectangle pageRect, float scaleFactor, out int nConsumedHeight)
		{
			// Bounds are computed once per print job, on the first page, with that page's width
			// and scale; later calls reuse them even if the page size changes.
			if (_bounds == Rectangle.Empty)
				InitializeMembers(pageRect.Width, scaleFactor);
			
			//walking rect
			if (_walkingRect == Rectangle.Empty)
				_walkingRect = new Rectangle(0, 0, pageRect.Width, pageRect.Height);
			else if (_walkingRect.Height < 0)
			{
				//last part (just the clipped content)
				_walkingRect.Height = pageRect.Height;
			}
				

			//set clip
			g.TranslateTransform(pageRect.X - _walkingRect.X, pageRect.Y - _walkingRect.Y);
			g.SetClip(_walkingRect);
			g.ScaleTransform(scaleFactor, scaleFactor);

			System.Windows.Forms.PaintEventArgs pea = new System.Windows.Forms.PaintEventArgs(g, _walkingRect);
			_control.Print(pea);

			// Step one page width to the right in the same row.
			_walkingRect = new Rectangle(_walkingRect.Right, _walkingRect.Top, pageRect.Width, pageRect.Height);
			
			//more pages in horizontal direction?
			if (_bounds.IntersectsWith(_walkingRect))
			{
				nConsumedHeight = pageRect.Height;
				return true;
			}
			
			//go to vert page?, 200 = magic number
			_walkingRect = new Rectangle(_bounds.X, _walkingRect.Bottom, pageRect.Width, 200);
			if (_bounds.IntersectsWith(_walkingRect))
			{
				// Marks that the next call must restore the full page height before printing this
				// row.
				_walkingRect.Height = -1;
				nConsumedHeight = pageRect.Height;
				return true;
			}
			
			nConsumedHeight = pageRect.Height;
			return false;
		}
	

		#region Helpers
		
		private void InitializeMembers(int nPageWidth, float scaleFactor)
		{
			Point ptLeftTop = new Point(Int32.MaxValue, Int32.MaxValue);
			Point ptRightBottom = new Point(Int32.MinValue, Int32.MinValue);
			CalculateBounds(_control.Cells, ref ptLeftTop, ref ptRightBottom);
			_bounds = new Rectangle(ptLeftTop.X, ptLeftTop.Y, ptRightBottom.X - ptLeftTop.X, ptRightBottom.Y - ptLeftTop.Y);
			// Width and height are scaled but the position is not, so the bounds' origin stays in
			// unscaled coordinates.
			_bounds.Width = (int)(_bounds.Width * scaleFactor);
			_bounds.Height = (int)(_bounds.Height * scaleFactor);
			_nColumnPages = _bounds.Width / nPageWidth + 1;
		}


		/// <summary>
		/// Divides by the scale factor to convert a printed size back to control coordinates.
		/// Example: 800 at factor 0.5 gives 1600.
		/// </summary>
		private Rectangle ApplyScaling(Rectangle rectOriginal, float scaleFactor)
		{
			Rectangle rect = rectOriginal;
			if (scaleFactor != 1.0f)
			{
				rect.Width = (int)(rect.Width / scaleFactor);
				rect.Height = (int)(rect.Height / scaleFactor);
			}
			return rect;
		}
		
		
		/// <summary>
		/// Recursive, so the result covers nested cells too; hidden cells and cells of empty size
		/// are skipped together with all their children.
		/// </summary>
		private static void CalculateBounds(GfxCellCollection cells, ref Point ptLeftTop, ref Point ptRightBottom)
		{
			Debug.Assert(cells != null);
			foreach (GfxCell c in cells)
			{
				if (c.Visible && c.Size != Size.Empty)
				{
					Rectangle rect = c.AbsoluteBounds;
					ptLeftTop.X = Math.Min(ptLeftTop.X, rect.Left);
					ptLeftTop.Y = Math.Min(ptLeftTop.Y, rect.Top);
					ptRightBottom.X = Math.Max(ptRightBottom.X, rect.Right);
					ptRightBottom.Y = Math.Max(ptRightBottom.Y, rect.Bottom);
					CalculateBounds(c.Cells, ref ptLeftTop, ref ptRightBottom);
				}
			}
		}


		/// <summary>
		/// Determine overall rectangle of given cells.
		/// </summary>
		private Rectangle GetOverallBounds(GfxCellCollection cells)
		{
			bool bInitialCell = true;
			Rectangle rectOverallBounds = Rectangle.Empty;
			foreach (GfxCell c in cells)
			{
				Rectangle rectCell = new Rectangle(
					new Point(c.Location.X, c.Location.Y),
					new System.Drawing.Size(c.Width, c.Height));
				if (bInitialCell)
				{
					bInitialCell = false;
					rectOverallBounds = rectCell;
				}
				else
					rectOverallBounds = Rectangle.Union(rectOverallBounds, rectCell);
			}
			return rectOverallBounds;
		}


		private bool Intersects(Rectangle testRect)
		{
			if (_bounds.IntersectsWith(testRect))
				return true;
			return false;
		}
		#endregion Helpers


		#region Member

		private GfxEdControl _control;

		/// <summary>
		/// Walking rectangle.
		/// </summary>
		private Rectangle _walkingRect = Rectangle.Empty;	// Empty -> not initialized

		/// <summary>
		/// Holds the whole drawing rectangle of all cells.
		/// </summary>
		private Rectangle _bounds = Rectangle.Empty;		// Empty -> not initialized

		/// <summary>
		/// Number of column pages.
		/// </summary>
		private int _nColumnPages = -1;				// <0 -> unknown
		#endregion Member
	}
	#endregion  classes

	abstract class AbstractNWLPrintPainter : IPrintPainterEx
	{
		GfxEdControl _control;
		GfxEdPrintNWL _print;
		int _nPage;
		INWLImplementationObject _impl;
		NWLEditor _editor;

		GfxCellCollection _cells;
		int _nMaxWidth;

		public AbstractNWLPrintPainter(INWLImplementationObject impl, NWLEditor editor)
		{
			_impl = impl;
			_editor = editor;
		}

		#region IPrintPainterEx members

		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			// The control is built lazily on the first page and disposed after the last, so the
			// same painter can run a new print job afterwards with a fresh control.
			if (_control == null)
			{
				_control = new GfxEdControl();
				_nPage = 0;
				_editor.UpdateEditorContent(_impl, null, _control, -1, NetworkOperation.None, ctx.ThisPageRect.Width, ctx.ThisPageRect.Width, ctx.Graphics, true, false);
				_print = new GfxEdPrintNWL(_control);
				_cells = _control.Cells;
				ProcessNetworks(_cells);
			}
			bool bMorePages = PrintPage(ctx, _print, out nConsumedHeight);
			_nPage++;
			// Page counting restarts with each new control, so the page-0 layout in the subclasses
			// runs once per job.
			if (!bMorePages && _control != null)
			{
				_control.Dispose();
				_control = null;
			}
			return bMorePages;
		}

		protected abstract bool PrintPage(IPrintContext ctx, GfxEdPrintNWL print, out int nConsumedHeight);

		#endregion IPrintPainter members

		#region
		/// <summary>
		/// Widens each network to the right edge of its widest visible rung and returns the largest
		/// such width; that value drives the scale factor.
		/// </summary>
		protected virtual int ProcessNetworks(GfxCellCollection cells)
		{
			for (int i = 0; i < cells.Count; i++)
			{
				GfxCell n = cells[i];
				GfxCellCollection nCells = n.Cells;
				int nRight = n.Width;
				for (int j = 0; j < nCells.Count; j++)
				{
					GfxCell rung = nCells[j];
					if (rung.Right > nRight && rung.Size != Size.Empty)
						nRight = rung.Right;
				}
				if (nRight > n.Width)
					n.Width = nRight;
				_nMaxWidth = Math.Max(nRight, _nMaxWidth);
			}
			return _nMaxWidth;
		}
		#endregion

		#region properties
		public int Page { get { return _nPage; } }

		public GfxCellCollection Cells { get { return _cells; } }

		public int MaxWidth { get { return _nMaxWidth; } }
		#endregion properties

	}

	class NWLPosterPrintPainter : AbstractNWLPrintPainter
	{
		public NWLPosterPrintPainter(INWLImplementationObject impl, NWLEditor editor)
			: base (impl, editor) { }

		protected override bool PrintPage(IPrintContext ctx, GfxEdPrintNWL print, out int nConsumedHeight)
		{
			int nAddHeight = 0;
			// The space above the printable area of the first page counts as already used, so the
			// first network starts below it.
			int nRemainingArea = ctx.FullPageRect.Height - ctx.ThisPageRect.Height;
			if (Page == 0)
			{
				int nSidebarHeight = ctx.FullPageRect.Height - ctx.ThisPageRect.Height;
				for (int i = 0; i < Cells.Count; i++)
				{
					GfxCell c = Cells[i];
					// A network that does not fit in the rest of the page is pushed to the top of
					// the next page. Example: page 1000, 700 used, network 400 high adds 300 to
					// the shift and leaves 400 used.
					if (nRemainingArea + c.Height > ctx.FullPageRect.Height)
					{
						nAddHeight += ctx.FullPageRect.Height - nRemainingArea;
						// A network taller than a page still breaks; only its part on the last
						// page it covers counts as used. Example: 2300 high on 1000 high pages
						// leaves 300 used.
						nRemainingArea = c.Height > ctx.FullPageRect.Height ? c.Height % ctx.FullPageRect.Height : c.Height;
					}
					else
					{
						nRemainingArea += c.Height;
					}
					// Every later network keeps the accumulated shift, so their order and relative
					// gaps within a page are kept.
					c.Location = new Point(c.Location.X, c.Location.Y + nAddHeight + nSidebarHeight);
				}
			}
			return print.PrintPage(ctx.Graphics, ctx.FullPageRect, out nConsumedHeight);
		}
	}

	class NWLScalingPrintPainter : AbstractNWLPrintPainter
	{
		float _scaleFactor = 1;
		public NWLScalingPrintPainter(INWLImplementationObject impl, NWLEditor editor)
			: base(impl, editor) { }

		protected override bool PrintPage(IPrintContext ctx, GfxEdPrintNWL print, out int nConsumedHeight)
		{
			int nWidth = ctx.FullPageRect.Width;
			// One pixel is added so that a diagram exactly as wide as the page is still scaled
			// down slightly.
			int nRungWidth = MaxWidth + 1;

			if (Page == 0)
			{
				int nThisPageWidth = ctx.FullPageRect.Width;
				int nFullPageHeight = ctx.FullPageRect.Height;
				int nThisPageHeight = ctx.ThisPageRect.Height;
				if (nWidth < nRungWidth)
				{
					// Only shrinks, never enlarges; the page sizes are divided by the factor so
					// the pagination below works in unscaled control units. Example: page 800,
					// rungs 1600 gives factor 0.5 and a 1000 high page counts as 2000.
					_scaleFactor = (float)nWidth / (float)nRungWidth;
					nFullPageHeight = (int)(nFullPageHeight / _scaleFactor);
					nThisPageWidth = (int)(nThisPageWidth / _scaleFactor);
					nThisPageHeight = (int)(nThisPageHeight / _scaleFactor);
				}

				int nAddHeight = 0;
				int nRemainingArea = nFullPageHeight - nThisPageHeight;
				for (int i = 0; i < Cells.Count; i++)
				{
					GfxCell c = Cells[i];
					int s = c.Height;

					// Same page-break rule as the poster layout, but in scaled-back units and
					// without the first-page offset added to the location.
					if (nRemainingArea + s > nFullPageHeight)
					{
						nAddHeight += nFullPageHeight - nRemainingArea;
						nRemainingArea = s > nFullPageHeight ? s % nFullPageHeight : s;
					}
					else
					{
						nRemainingArea += s;
					}
					c.Location = new Point(c.Location.X, c.Location.Y + nAddHeight);
				}
			}
			return print.PrintPage(ctx.Graphics, ctx.ThisPageRect, _scaleFactor, out nConsumedHeight);
		}
	}
}
