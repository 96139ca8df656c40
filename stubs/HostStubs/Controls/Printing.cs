// Stand-in for the host's printing service (Core.Printing): printable views, print painters, the page context and the cell printer.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Core.Printing
{
	/// <summary>
	/// One page to print: the graphics, the full page area and the part left for this print job.
	/// </summary>
	public interface IPrintContext
	{
		Graphics Graphics { get; }
		Rectangle FullPageRect { get; }
		Rectangle ThisPageRect { get; }
	}

	public class PrintContext : IPrintContext
	{
		public PrintContext(Graphics graphics, Rectangle fullPageRect, Rectangle thisPageRect)
		{
			Graphics = graphics;
			FullPageRect = fullPageRect;
			ThisPageRect = thisPageRect;
		}

		public Graphics Graphics { get; private set; }
		public Rectangle FullPageRect { get; private set; }
		public Rectangle ThisPageRect { get; private set; }
	}

	/// <summary>
	/// Prints page by page; returns true while more pages follow.
	/// </summary>
	public interface IPrintPainterEx
	{
		bool PrintPage(IPrintContext ctx, out int nConsumedHeight);
	}

	public interface IPrintableEx
	{
		IPrintPainterEx CreatePrintPainter(long nPosition, int nLength);
	}

	/// <summary>
	/// Prints the cells of a GfxEdControl on pages: each page shows the next page-sized window of the
	/// canvas, left to right, then the next row.
	/// </summary>
	public class GfxEdPrint
	{
		private readonly GfxEdControl _control;
		private Rectangle _bounds = Rectangle.Empty;
		private Point _pagePos;
		private bool _bStarted;

		public GfxEdPrint(GfxEdControl control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			_control = control;
		}

		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
		{
			if (!_bStarted)
			{
				_bounds = GetCellBounds();
				_pagePos = new Point(Math.Min(0, _bounds.X), Math.Min(0, _bounds.Y));
				_bStarted = true;
			}
			Rectangle window = new Rectangle(_pagePos, pageRect.Size);
			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			g.SetClip(pageRect);
			g.TranslateTransform(pageRect.X - window.X, pageRect.Y - window.Y);
			_control.Print(new PaintEventArgs(g, window));
			g.Restore(state);

			nConsumedHeight = Math.Min(pageRect.Height, Math.Max(0, _bounds.Bottom - window.Y));
			if (window.Right < _bounds.Right)
			{
				_pagePos = new Point(window.Right, window.Y);
				return true;
			}
			if (window.Bottom < _bounds.Bottom)
			{
				_pagePos = new Point(Math.Min(0, _bounds.X), window.Bottom);
				return true;
			}
			return false;
		}

		private Rectangle GetCellBounds()
		{
			Rectangle bounds = Rectangle.Empty;
			foreach (GfxCell cell in _control.Cells)
			{
				if (!cell.LocalVisible)
				{
					continue;
				}
				Rectangle r = cell.AbsoluteBounds;
				foreach (GfxCell sub in cell.Cells)
				{
					if (sub.LocalVisible)
					{
						r = Rectangle.Union(r, sub.AbsoluteBounds);
					}
				}
				bounds = bounds.IsEmpty ? r : Rectangle.Union(bounds, r);
			}
			return bounds;
		}
	}
}
