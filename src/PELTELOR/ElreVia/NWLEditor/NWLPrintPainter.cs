/*
 * Prints a network implementation page by page. The first call fills an off-screen GfxEdControl
 * through the editor at the page width. It then pushes top-level cells down so that none starts
 * across a page break. Later calls continue from the same GfxEdPrint until it reports no further
 * page; the control is then disposed and cleared, so the next print starts fresh.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.NWLObject;
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NWLPrintPainter : IPrintPainterEx
	{
		private GfxEdControl _control;
		private GfxEdPrint _print;
		private int _nPage;
		private INWLImplementationObject _impl;
		private NWLEditor _editor;

		public NWLPrintPainter(INWLImplementationObject impl, NWLEditor editor)
		{
			_impl = impl;
			_editor = editor;
		}


		public bool PrintPage(PELTELOR.ElreVia.Core.Printing.IPrintContext ctx, out int nConsumedHeight)
		{
			if (_control == null)
			{
				_control = new GfxEdControl();
				_editor.UpdateEditorContent(_impl, null, _control, -1, NetworkOperation.None,
					ctx.ThisPageRect.Width,
					ctx.ThisPageRect.Width,
					ctx.Graphics, true, false);

				_print = new GfxEdPrint(_control);

				GfxCellCollection cells = _control.Cells;
				int hAccum = 0;
				// hCurr starts as the height already used on the first page, which is the full
				// page height minus what remains.
				int hCurr = ctx.FullPageRect.Height - ctx.ThisPageRect.Height;
				for (int i = 0; i < cells.Count; i++)
				{
					GfxCell cell = cells[i];
					GfxCellCollection subCells = cell.Cells;

					// Each cell is widened to cover its rightmost sub-cell.
					int wOfCell = cell.Width;
					for (int j = 0; j < subCells.Count; j++)
					{
						if (subCells[j].Right > wOfCell)
							wOfCell = subCells[j].Right;
					}
					if (wOfCell > cell.Width)
						cell.Width = wOfCell;

					// With a page height of 1000, hCurr 900 and a 300-high cell, hAccum grows by
					// 100 so the cell starts the next page, and hCurr becomes 300. A 2300-high
					// cell leaves hCurr at 2300 % 1000 = 300.
					if (hCurr + cell.Height > ctx.FullPageRect.Height)
					{
						hAccum += ctx.FullPageRect.Height - hCurr;

						if (cell.Height > ctx.FullPageRect.Height)
							hCurr = cell.Height % ctx.FullPageRect.Height;
						else
							hCurr = cell.Height;
					}
					else
						hCurr = hCurr + cell.Height;

					// hAccum is cumulative, so every later cell keeps the shifts made before it.
					cell.Location = new Point(cell.Location.X, cell.Location.Y + hAccum);
				}
			}

			bool bPrintNextPage = _print.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight);
			_nPage++;

			if (!bPrintNextPage && _control != null)
			{
				_control.Dispose();
				_control = null;
			}
			return bPrintNextPage;
		}
	}
}
