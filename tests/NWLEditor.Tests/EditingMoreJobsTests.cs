using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using Xunit;
using static NWLEditor.Tests.Host;

namespace NWLEditor.Tests
{
	/// <summary>Multi-selection, IL line clipboard, pin groups and compile-message marks through the editor as the start joins it.</summary>
	public class EditingMoreJobsTests
	{
		public EditingMoreJobsTests()
		{
			Host.Reset();
		}

		// ---- helpers (the shared ones are in HostFixture) ----

		/// <summary>Ctrl+click as Windows Forms delivers it: the Ctrl key goes down, the click, the key goes up.</summary>
		private static void CtrlClick(GfxEdControl gfx, GfxCell cell)
		{
			Raise(gfx, "OnKeyDown", new KeyEventArgs(Keys.ControlKey | Keys.Control));
			Click(gfx, cell);
			Raise(gfx, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
		}

		private static void Run(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Guid command)
		{
			Assert.True(editor.CanExecuteStandardCommand(command), "command enabled");
			editor.ExecuteStandardCommand(command);
			Host.Pump();
		}

		// ---- jobs ----

		[Fact]
		public void CtrlClickSelectsSeveralCells()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			Click(gfx, TextCell(gfx, "xStart"));
			CtrlClick(gfx, TextCell(gfx, "xStop"));
			Assert.True(TextCell(gfx, "xStart").Selected);
			Assert.True(TextCell(gfx, "xStop").Selected);
			// Ctrl+click on a selected cell takes it out again; a plain click selects only the cell.
			CtrlClick(gfx, TextCell(gfx, "xStop"));
			Assert.False(TextCell(gfx, "xStop").Selected);
			Assert.True(TextCell(gfx, "xStart").Selected);
			Click(gfx, TextCell(gfx, "xStop"));
			Assert.False(TextCell(gfx, "xStart").Selected);
		}

		[Fact]
		public void CopyPasteAndCutILLines()
		{
			var editor = OpenProgram();
			Host.Setup.RunBatchLine("network viewasil");
			Host.Pump();
			try
			{
				GfxEdControl gfx = Gfx(editor);
				INetworkWithIL net = (INetworkWithIL)Host.Implementation(editor).NetworkList[0];
				int n = net.ILLineCount;
				// The line's operator cell (left of its operand on the same row).
				GfxCell operand = TextCell(gfx, "xStart", 0, "NWLILTextCell");
				GfxCell op = operand.Parent.Cells.Cast<GfxCell>().Last(c => c.GetType().Name == "NWLILTextCell" && c.Bounds.Top == operand.Bounds.Top && c.Bounds.Left < operand.Bounds.Left);
				Click(gfx, op);
				Assert.True(operand.Selected);
				Run(editor, Copy);
				Assert.True(Clipboard.GetDataObject().GetDataPresent("NWL_ILStatements"));
				Run(editor, Paste);
				Assert.Equal(n + 1, ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount);
				// Cut takes the (pasted) first line away again.
				Click(gfx, gfx.Cells[0].Cells.Cast<GfxCell>().SelectMany(c => All(c.Cells).Prepend(c)).First(c => c.GetType().Name == "NWLILTextCell"));
				Run(editor, Cut);
				Assert.Equal(n, ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount);
				Run(editor, Undo);
				Run(editor, Undo);
				Assert.Equal(n, ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount);
			}
			finally
			{
				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
			}
		}

		[Fact]
		public void ClickOnPinGroupHeaderCollapsesAndExpands()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			Assert.True(HasPin(gfx, "xEnable"));
			// A click on the group name only selects; the [-] square on its left collapses.
			Click(gfx, TextCell(gfx, "Control", 0, "NWLPinGroupNameTextCell"));
			Assert.True(HasPin(gfx, "xEnable"));
			ClickSquare(gfx);
			Assert.False(HasPin(gfx, "xEnable"));
			Assert.True(HasPin(gfx, "xRunning"));
			// The networks are built anew, not added to the old cells.
			Assert.Equal(Host.Implementation(editor).NetworkList.Length, gfx.Cells.Count);
			ClickSquare(gfx);
			Assert.True(HasPin(gfx, "xEnable"));
		}

		private static void ClickSquare(GfxEdControl gfx)
		{
			Rectangle r = TextCell(gfx, "Control", 0, "NWLPinGroupNameTextCell").AbsoluteBounds;
			Click(gfx, new Point(r.Left + r.Height / 2, r.Top + r.Height / 2));
			Host.Pump();
		}

		private static bool HasPin(GfxEdControl gfx, string stPin)
		{
			return All(gfx.Cells).Any(c => c.Text == stPin && c.GetType().Name == "NWLUnselectableTextCell" && c.Visible);
		}

		[Fact]
		public void TheBuildMarksUndeclaredOperandsAndPlaceholders()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			// tDelay is declared no more, and an empty box (type and instance ???) ends network 1.
			string stDeclaration = PELTELOR.ElreVia.VarDeclObject.DeclarationAccess.Read(Host.Setup.ProjectHandle, Host.Setup.Project.ProgramGuid);
			PELTELOR.ElreVia.VarDeclObject.DeclarationAccess.Write(Host.Setup.ProjectHandle, Host.Setup.Project.ProgramGuid, stDeclaration.Replace("tDelay :", "tPause :"));
			FocusCell(editor, "NWLNetworkCell", -1, false);
			Host.Run("network insertemptybox");
			// A second build clears the first one's messages.
			for (int i = 0; i < 2; i++)
			{
				ClickMenu("&Build", "&Build");
				Assert.Equal(3, editor.MessageIndicationController.GetMessageIndications(null).Count());
				Assert.Single(editor.MessageIndicationController.GetMessageIndications(p => p.ItemId == (long)TextCell(gfx, "tDelay").Tag));
				Assert.Single(editor.MessageIndicationController.GetMessageIndications(p => p.ItemId == (long)TextCell(gfx, "???").Tag));
			}
			Host.Setup.Project.Restore();
			Host.Pump();
			ClickMenu("&Build", "&Build");
			Assert.Empty(editor.MessageIndicationController.GetMessageIndications(null));
		}

		[Fact]
		public void ILStatementsArePastedOnlyInTheILView()
		{
			var editor = OpenProgram();
			Host.Setup.RunBatchLine("network viewasil");
			Host.Pump();
			GfxEdControl gfx = Gfx(editor);
			try
			{
				GfxCell operand = TextCell(gfx, "xStart", 0, "NWLILTextCell");
				Click(gfx, operand);
				Run(editor, Copy);
				Assert.True(Clipboard.GetDataObject().GetDataPresent("NWL_ILStatements"));
				// On an operand cell only text is taken.
				Assert.False(editor.CanExecuteStandardCommand(Paste));
			}
			finally
			{
				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
			}
			Click(gfx, TextCell(gfx, "xStart"));
			Assert.False(editor.CanExecuteStandardCommand(Paste));
			Click(gfx, new Point(20, gfx.Cells[1].AbsoluteBounds.Top + 30));
			Assert.False(editor.CanExecuteStandardCommand(Paste));
		}
	}
}
