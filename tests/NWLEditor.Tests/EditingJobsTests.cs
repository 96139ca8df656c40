using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using Xunit;
using static NWLEditor.Tests.Host;

namespace NWLEditor.Tests
{
	/// <summary>Selection, clipboard, undo, text edit, toolbox and find through the editor as the start joins it.</summary>
	public class EditingJobsTests
	{

		public EditingJobsTests()
		{
			Host.Reset();
		}

		// ---- helpers: the editor's window parts and Windows Forms' way of calling them ----

		private static void Key(GfxEdControl gfx, Keys keys)
		{
			Raise(gfx, "OnKeyDown", new KeyEventArgs(keys));
		}

		private static string Focused(GfxEdControl gfx)
		{
			return gfx.FocusedCell != null ? gfx.FocusedCell.Text : null;
		}

		private static int Networks(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			return Host.Implementation(editor).NetworkList.Length;
		}

		private static string Text(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			List<string> texts = new List<string>();
			foreach (INWLItem item in NWLModelHelper.AllItems(Host.Implementation(editor).NetworkList))
			{
				IOperand op = item as IOperand;
				if (op != null && !string.IsNullOrEmpty(op.OperandExpr))
				{
					texts.Add(op.OperandExpr);
				}
			}
			return string.Join(" ", texts);
		}

		private static int Count(string stText, string stWord)
		{
			return Array.FindAll(stText.Split(' '), w => w == stWord).Length;
		}

		/// <summary>Runs the start's Edit menu item of the command (as a click on it does), after checking it is enabled.</summary>
		private static void Run(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Guid command)
		{
			Assert.True(editor.CanExecuteStandardCommand(command), "command enabled");
			ToolStripMenuItem edit = (ToolStripMenuItem)MainWindow().MainMenuStrip.Items[1];
			string stItem = command == Undo ? "&Undo" : command == Redo ? "&Redo" : command == Cut ? "Cu&t" : command == Copy ? "&Copy" : command == Paste ? "&Paste" : "&Delete";
			foreach (ToolStripItem item in edit.DropDownItems)
			{
				if (item.Text == stItem)
				{
					item.PerformClick();
				}
			}
			Host.Pump();
		}

		// ---- jobs ----

		[Fact]
		public void SelectWithMouseAndKeyboard()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			Click(gfx, TextCell(gfx, "xStart"));
			Assert.Equal("xStart", Focused(gfx));
			long nPosition;
			int nLength;
			editor.GetSelection(out nPosition, out nLength);
			Assert.Equal("xStart", TextAt(editor, nPosition));
			GfxCell first = gfx.FocusedCell;
			Key(gfx, Keys.Right);
			Assert.NotSame(first, gfx.FocusedCell);
			Assert.Equal(0, NetworkIndexOfFocus(editor, gfx));
			GfxCell second = gfx.FocusedCell;
			// Tab and Shift+Tab, typed as a user does, move within the editor.
			Xdotool(gfx, "key Tab", () => gfx.FocusedCell != second);
			Assert.NotSame(second, gfx.FocusedCell);
			Xdotool(gfx, "key shift+Tab", () => gfx.FocusedCell == second);
			Assert.Same(second, gfx.FocusedCell);
			Key(gfx, Keys.End);
			GfxCell last = gfx.FocusedCell;
			Key(gfx, Keys.Home);
			Assert.NotSame(last, gfx.FocusedCell);
			Assert.Equal(0, NetworkIndexOfFocus(editor, gfx));
			Key(gfx, Keys.Control | Keys.End);
			Assert.True(NetworkIndexOfFocus(editor, gfx) >= Networks(editor) - 1);
			Key(gfx, Keys.Control | Keys.Home);
			Assert.Equal(0, NetworkIndexOfFocus(editor, gfx));
			Key(gfx, Keys.Next);
			Assert.True(NetworkIndexOfFocus(editor, gfx) > 0);
		}

		private static string TextAt(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, long nPosition)
		{
			long nId;
			short nOffset;
			PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out nId, out nOffset);
			foreach (INWLItem item in NWLModelHelper.AllItems(Host.Implementation(editor).NetworkList))
			{
				if (item.Id == (nId & 0xFFFFFFFFFFFL))
				{
					return item is IOperand ? ((IOperand)item).OperandExpr : item.GetType().Name;
				}
			}
			return null;
		}

		private static int NetworkIndexOfFocus(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, GfxEdControl gfx)
		{
			GfxCell top = gfx.FocusedCell.TopLevelParent;
			return gfx.Cells.IndexOf(top);
		}

		private static void ClickNetwork(GfxEdControl gfx, int nIndex)
		{
			Click(gfx, new Point(20, gfx.Cells[nIndex].AbsoluteBounds.Top + 30));
			Assert.Same(gfx.Cells[nIndex], gfx.FocusedCell);
		}

		[Fact]
		public void CopyPasteNetworkThenUndoRedo()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			int n = Networks(editor);
			ClickNetwork(gfx, 0);
			Run(editor, Copy);
			ClickNetwork(gfx, 1);
			Run(editor, Paste);
			Assert.Equal(n + 1, Networks(editor));
			Assert.Equal(Networks(editor), gfx.Cells.Count);
			// Undo after paste: the pasted network and its cell go.
			Run(editor, Undo);
			Assert.Equal(n, Networks(editor));
			Assert.Equal(n, gfx.Cells.Count);
			Run(editor, Redo);
			Assert.Equal(n + 1, Networks(editor));
			Assert.Equal(n + 1, gfx.Cells.Count);
			Run(editor, Undo);
		}

		[Fact]
		public void PasteIsRefusedWithNothingCopiedAndForANetworkOnAnOperand()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			// An empty clipboard (as on a fresh start) holds nothing to paste.
			Clipboard.Clear();
			ClickNetwork(gfx, 0);
			Assert.False(editor.CanExecuteStandardCommand(Paste));
			Run(editor, Copy);
			Click(gfx, TextCell(gfx, "xStart"));
			Assert.False(Clipboard.ContainsText());
			Assert.False(editor.CanExecuteStandardCommand(Paste));
			ClickNetwork(gfx, 1);
			Assert.True(editor.CanExecuteStandardCommand(Paste));
		}

		[Fact]
		public void CopyOperandAndPasteOnAnotherOperand()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			string stBefore = Text(editor);
			Click(gfx, TextCell(gfx, "xStart"));
			Run(editor, Copy);
			Click(gfx, TextCell(gfx, "xDone"));
			Run(editor, Paste);
			Assert.Equal(Count(stBefore, "xDone") - 1, Count(Text(editor), "xDone"));
			Assert.Equal(Count(stBefore, "xStart") + 1, Count(Text(editor), "xStart"));
			Run(editor, Undo);
			Assert.Equal(stBefore, Text(editor));
		}

		[Fact]
		public void CopyBoxAndPasteOnANetwork()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			GfxCell box = TextCell(gfx, "ADD").Parent;
			Click(gfx, new Point(box.AbsoluteBounds.Left + 5, box.AbsoluteBounds.Bottom - 5));
			Assert.Equal("NWLBoxCell", gfx.FocusedCell.GetType().Name);
			Run(editor, Copy);
			ClickNetwork(gfx, 1);
			int n = Networks(editor);
			Run(editor, Paste);
			// A tree pasted on a network that has items comes in a new network after it; one undo step takes it away.
			Assert.Equal(n + 1, Networks(editor));
			Assert.Equal("ADD", ((IBoxTreeBox)Host.Implementation(editor).NetworkList[2].GetTree(0)).BoxType);
			Run(editor, Undo);
			Assert.Equal(n, Networks(editor));
		}

		/// <summary>The inline text box of the cell being edited (on its panel on the editor's control).</summary>
		private static TextBox InlineEditor(GfxEdControl gfx)
		{
			foreach (Control panel in gfx.Controls)
			{
				foreach (Control c in panel.Controls)
				{
					if (c is TextBox && c.Visible)
					{
						return (TextBox)c;
					}
				}
			}
			return null;
		}

		/// <summary>Answers the next modal dialog with the button of the text, as the user would (for 5 s at most, or until the timer is disposed).</summary>
		private static Timer AnswerNextDialog(string stButton, List<string> titles)
		{
			Timer timer = new Timer { Interval = 200 };
			DateTime end = DateTime.Now.AddSeconds(5);
			timer.Tick += (s, e) =>
			{
				if (DateTime.Now > end)
				{
					timer.Stop();
				}
				foreach (Form form in Application.OpenForms)
				{
					if (form.Modal)
					{
						foreach (Control c in form.Controls)
						{
							if (c is Button && c.Text == stButton)
							{
								timer.Stop();
								titles.Add(form.Text);
								((Button)c).PerformClick();
								return;
							}
						}
					}
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void EditOperandInPlaceAndDeclareTheNewName()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			string stBefore = Text(editor);
			Click(gfx, TextCell(gfx, "xStart"));
			// Typing on a focused operand opens the inline editor with that character.
			Raise(gfx, "OnKeyPress", new KeyPressEventArgs('x'));
			TextBox box = InlineEditor(gfx);
			Assert.NotNull(box);
			box.Text = "xNewInput";
			List<string> dialogs = new List<string>();
			AnswerNextDialog("OK", dialogs);
			Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
			Host.Pump();
			Assert.Null(InlineEditor(gfx));
			Assert.Equal(Count(stBefore, "xStart") - 1, Count(Text(editor), "xStart"));
			Assert.Equal(1, Count(Text(editor), "xNewInput"));
			Assert.Equal(new[] { "Auto Declare" }, dialogs);
			Assert.Contains("xNewInput : BOOL;", PELTELOR.ElreVia.VarDeclObject.DeclarationAccess.Read(Host.Setup.ProjectHandle, Host.Setup.Project.ProgramGuid));
			// The editor stores the name the declaration gave as a further operand change: two steps back.
			Run(editor, Undo);
			Run(editor, Undo);
			Assert.Equal(stBefore, Text(editor));

			// A literal is no name to declare: editing the 1 of nCount := ADD(nCount, 1) into 2 asks nothing.
			Click(gfx, TextCell(gfx, "1"));
			Raise(gfx, "OnKeyPress", new KeyPressEventArgs('2'));
			InlineEditor(gfx).Text = "2";
			using (AnswerNextDialog("Cancel", dialogs))
			{
				Raise(InlineEditor(gfx), "OnKeyPress", new KeyPressEventArgs('\r'));
				Host.Pump();
			}
			Assert.Equal(new[] { "Auto Declare" }, dialogs);
			Assert.Equal(1, Count(Text(editor), "2"));
		}

		/// <summary>Drags the toolbox item (as the start's toolbox puts it in the data object) onto the canvas point and drops it.</summary>
		private static void Drop(GfxEdControl gfx, object data, Point ptCanvas, DragDropEffects allowed = DragDropEffects.Copy | DragDropEffects.Move)
		{
			DataObject dataObject = data as DataObject ?? new DataObject(data.GetType().FullName, data);
			Point ptClient = gfx.RectangleToControl(new Rectangle(ptCanvas, new Size(1, 1))).Location;
			Point pt = gfx.PointToScreen(ptClient);
			DragEventArgs e = new DragEventArgs(dataObject, 0, pt.X, pt.Y, allowed, DragDropEffects.None);
			Raise(gfx, "OnDragEnter", e);
			Raise(gfx, "OnDragOver", e);
			Raise(gfx, "OnDragDrop", e);
			Host.Pump();
		}

		private static PELTELOR.ElreVia.ToolBox.IToolBoxItem ToolBoxItem(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, string stName)
		{
			foreach (PELTELOR.ElreVia.ToolBox.IToolBoxItem item in editor.ToolBoxItems)
			{
				if (item.Name == stName)
				{
					return item;
				}
			}
			throw new InvalidOperationException("no toolbox item " + stName);
		}

		private static Point Center(GfxCell cell)
		{
			Rectangle r = cell.AbsoluteBounds;
			return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
		}

		[Fact]
		public void DragToolBoxItemsOntoTheNetworks()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			int n = Networks(editor);
			string stBefore = SnippetText(editor);
			Drop(gfx, ToolBoxItem(editor, "Network"), new Point(20, gfx.Cells[0].AbsoluteBounds.Top + 30));
			Assert.Equal(n + 1, Networks(editor));
			Run(editor, Undo);
			Assert.Equal(stBefore, SnippetText(editor));
			// A standard block dropped on an operand takes the operand as its input.
			Drop(gfx, ToolBoxItem(editor, "ADD"), Center(TextCell(gfx, "xStart")));
			Assert.Contains("ADD(xStart", SnippetText(editor));
			Run(editor, Undo);
			Assert.Equal(stBefore, SnippetText(editor));
			// A project POU (a function block) gets an instance.
			Drop(gfx, ToolBoxItem(editor, "FB_Motor"), Center(TextCell(gfx, "xStop")));
			Assert.Contains("FB_Motor_1(", SnippetText(editor));
			// The proposed instance name waits in the inline editor; Return declares it.
			TextBox box = InlineEditor(gfx);
			Assert.NotNull(box);
			Assert.Equal("FB_Motor_1", box.Text);
			List<string> dialogs = new List<string>();
			AnswerNextDialog("OK", dialogs);
			Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
			Host.Pump();
			Assert.Equal(new[] { "Auto Declare" }, dialogs);
			Assert.Contains("FB_Motor_1 : FB_Motor;", PELTELOR.ElreVia.VarDeclObject.DeclarationAccess.Read(Host.Setup.ProjectHandle, Host.Setup.Project.ProgramGuid));
			Run(editor, Undo);
			Assert.Equal(stBefore, SnippetText(editor));
		}

		[Fact]
		public void DragContactAndCoilInLadder()
		{
			var editor = OpenProgram();
			Host.Setup.RunBatchLine("network viewasladder");
			Host.Pump();
			try
			{
				GfxEdControl gfx = Gfx(editor);
				string stBefore = SnippetText(editor);
				// A contact dropped on a contact goes in series before it.
				Drop(gfx, ToolBoxItem(editor, "Contact"), Center(TextCell(gfx, "xStart")));
				Assert.Contains("OR(AND(, xStart), xMotor)", SnippetText(editor));
				Run(editor, Undo);
				Assert.Equal(stBefore, SnippetText(editor));
				// A coil dropped on a coil adds a second coil to the rung.
				Drop(gfx, ToolBoxItem(editor, "Coil"), Center(TextCell(gfx, "xDone")));
				Assert.Contains("xDone := tonDelay(IN := xMotor, PT := tDelay).Q;  := tonDelay(IN := xMotor, PT := tDelay).Q;", SnippetText(editor));
				Run(editor, Undo);
				Assert.Equal(stBefore, SnippetText(editor));
			}
			finally
			{
				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
			}
		}

		/// <summary>
		/// Drags with the mouse as a user does: xdotool sends the X events (Ctrl held from before the press
		/// for a copy) while the editor's drag runs mono's drag-and-drop loop, until the drop changed the networks.
		/// </summary>
		private static void MouseDrag(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, GfxCell source, GfxCell target, bool bCopy)
		{
			GfxEdControl gfx = Gfx(editor);
			Func<GfxCell, Point> onScreen = cell => gfx.PointToScreen(gfx.RectangleToControl(cell.AbsoluteBounds).Location + new Size(cell.AbsoluteBounds.Width / 2, cell.AbsoluteBounds.Height / 2));
			// Both cells lie in the first networks: an undo may have scrolled the view below them.
			gfx.AutoScrollPosition = Point.Empty;
			Host.Pump();
			Point a = onScreen(source), b = onScreen(target);
			// The mouse lands on the source cell, as the editor sees it, before the press.
			Point? landed = null;
			MouseEventHandler moved = (s, e) => landed = e.Location;
			gfx.MouseMove += moved;
			Xdotool(gfx, string.Format("mousemove {0} {1} mousemove {2} {1}", a.X - 1, a.Y, a.X), () => landed == gfx.PointToClient(a));
			gfx.MouseMove -= moved;
			Assert.True(source.AbsoluteBounds.Contains(gfx.PointToCanvas(landed.Value)), "the mouse is on the dragged cell");
			if (bCopy)
			{
				Xdotool(gfx, "keydown ctrl", () => (Control.ModifierKeys & Keys.Control) != 0);
			}
			string stBefore = SnippetText(editor);
			Xdotool(gfx, string.Format("mousedown 1 sleep 0.3 mousemove {0} {1} sleep 0.3 mousemove {2} {3} sleep 0.5 mousemove {4} {5} sleep 0.5 mouseup 1",
				a.X + 10, a.Y + 10, (a.X + b.X) / 2, (a.Y + b.Y) / 2, b.X, b.Y), () => SnippetText(editor) != stBefore);
			if (bCopy)
			{
				Xdotool(gfx, "keyup ctrl", () => (Control.ModifierKeys & Keys.Control) == 0);
			}
		}

		[Fact]
		public void DragABoxWithinTheEditorMovesItAndWithCtrlCopiesIt()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			string stBefore = SnippetText(editor);
			INetwork[] networks = Host.Implementation(editor).NetworkList;
			IBoxTree or = ((IBoxTreeBox)((IBoxTreeAssign)networks[0].GetTree(0)).RValue).InputItemList[0];
			IBoxTree pt = ((IBoxTreeBox)((IBoxTreeAssign)networks[1].GetTree(0)).RValue).InputItemList[1];
			Func<long, GfxCell> cell = tag => All(gfx.Cells).First(c => c.Tag is long && (long)c.Tag == tag);
			// The OR box onto the timer's PT input: it leaves its place, and one undo puts it back.
			MouseDrag(editor, cell(or.Id | 0x600000000000L), cell(pt.Id | 0x100000000000L), false);
			Assert.StartsWith("xMotor := AND(, NOT xStop);\n | xDone := tonDelay(IN := xMotor, PT := OR(xStart, xMotor)).Q;", SnippetText(editor));
			Run(editor, Undo);
			Assert.Equal(stBefore, SnippetText(editor));
			MouseDrag(editor, cell(or.Id | 0x600000000000L), cell(pt.Id | 0x100000000000L), true);
			string stCopied = "xMotor := AND(OR(xStart, xMotor), NOT xStop);\n | xDone := tonDelay(IN := xMotor, PT := OR(xStart, xMotor)).Q;";
			Assert.StartsWith(stCopied, SnippetText(editor));
			// A box selected before the Ctrl press is copied too.
			Run(editor, Undo);
			Click(gfx, cell(or.Id | 0x600000000000L));
			MouseDrag(editor, cell(or.Id | 0x600000000000L), cell(pt.Id | 0x100000000000L), true);
			Assert.StartsWith(stCopied, SnippetText(editor));
		}

		private static bool HasBookmark(GfxCell networkCell)
		{
			return (bool)networkCell.GetType().GetProperty("HasBookmark").GetValue(networkCell);
		}

		[Fact]
		public void ToggleBookmarkOnANetwork()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			// A bookmark set on an element goes on its network.
			Click(gfx, TextCell(gfx, "tDelay"));
			ClickMenu("&Edit", "Toggle &bookmark");
			Assert.True(HasBookmark(gfx.Cells[1]));
			Assert.False(HasBookmark(gfx.Cells[0]));
			// The network cells built anew show it too.
			Host.Setup.RunBatchLine("network insertnetwork");
			Host.Pump();
			Run(editor, Undo);
			Assert.True(HasBookmark(gfx.Cells[1]));
			ClickNetwork(gfx, 1);
			ClickMenu("&Edit", "Toggle &bookmark");
			Assert.False(HasBookmark(gfx.Cells[1]));
		}

		[Fact]
		public void ZoomFromTheViewMenu()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			int nHeight = gfx.AutoScrollMinSize.Height;
			ClickMenu("&View", "Zoom 150 %");
			Assert.Equal(1.5f, gfx.ZoomFactor);
			Assert.Equal((int)Math.Ceiling(gfx.CanvasSize.Height * 1.5f), gfx.AutoScrollMinSize.Height);
			ClickMenu("&View", "Zoom 100 %");
			Assert.Equal(nHeight, gfx.AutoScrollMinSize.Height);
		}

		private static ToolStripItem ContextItem(string stText)
		{
			foreach (ToolStripItem item in MainWindow().LastContextMenu.Items)
			{
				if (item.Text == stText)
				{
					return item;
				}
			}
			return null;
		}

		[Fact]
		public void ContextMenuCopyAndPaste()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			string stBefore = Text(editor);
			Click(gfx, Center(TextCell(gfx, "xStart")), MouseButtons.Right);
			Assert.True(MainWindow().LastContextMenu.Visible);
			Assert.Equal("xStart", Focused(gfx));
			Assert.True(ContextItem("&Copy").Enabled);
			ContextItem("&Copy").PerformClick();
			MainWindow().LastContextMenu.Close();
			Click(gfx, Center(TextCell(gfx, "xDone")), MouseButtons.Right);
			Assert.True(ContextItem("&Paste").Enabled);
			ContextItem("&Paste").PerformClick();
			MainWindow().LastContextMenu.Close();
			Host.Pump();
			Assert.Equal(Count(stBefore, "xStart") + 1, Count(Text(editor), "xStart"));
			Run(editor, Undo);
			Assert.Equal(stBefore, Text(editor));
		}

		private static string SnippetText(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			List<string> texts = new List<string>();
			foreach (INetwork net in Host.Implementation(editor).NetworkList)
			{
				texts.Add(((NWLItem)net).GetText());
			}
			return string.Join(" | ", texts);
		}

		[Fact]
		public void DeleteOperandThenUndo()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			string stBefore = Text(editor);
			GfxCell cell = TextCell(gfx, "tDelay");
			Click(gfx, cell);
			Run(editor, Delete);
			// The emptied cell is painted (stale syntax chunks made the paint fail) and the operand is gone.
			Host.Pump();
			Assert.False(editor.IsDisposed);
			Assert.Equal(Count(stBefore, "tDelay") - 1, Count(Text(editor), "tDelay"));
			Run(editor, Undo);
			Assert.Equal(stBefore, Text(editor));
		}

		[Fact]
		public void EditKeysActOnThePartThatHasTheFocus()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			int nNetworks = Networks(editor);
			// Del is Edit > Delete.
			ClickNetwork(gfx, 1);
			Xdotool(gfx, "key Delete", () => Networks(editor) == nNetworks - 1);
			Assert.Equal(nNetworks - 1, Networks(editor));
			// The declaration text keeps its own keys (Del deletes a character) and Edit > Cut cuts its text, not the network.
			TextBox declaration = (TextBox)Host.Setup.Frame.EditorViewInFront.Panes[0];
			int nLength = declaration.Text.Length;
			Point pt = declaration.PointToScreen(new Point(10, 8));
			Xdotool(gfx, string.Format("mousemove {0} {1} click 1 sleep 0.3 key Delete ctrl+a", pt.X, pt.Y), () => declaration.Text.Length == nLength - 1 && declaration.SelectionLength > 0);
			Assert.Equal(nLength - 1, declaration.Text.Length);
			ClickMenu("&Edit", "Cu&t");
			Assert.Equal(string.Empty, declaration.Text);
			Assert.Equal(nNetworks - 1, Networks(editor));
			// Leaving the text stores it now, not after the next test has restored the project.
			MainWindow().FocusEditorInFront();
			Host.Pump();
		}

		[Fact]
		public void FindAndReplaceFromTheEditMenu()
		{
			var editor = OpenProgram();
			GfxEdControl gfx = Gfx(editor);
			var find = MainWindow().ShowFind();
			find.FindText = "xMotor";
			find.ReplaceText = "xPump";
			Assert.True(find.FindNext());
			Assert.Equal("xMotor", Focused(gfx));
			string stBefore = Text(editor);
			Assert.True(find.Replace());
			Host.Pump();
			Assert.Equal(Count(stBefore, "xMotor") - 1, Count(Text(editor), "xMotor"));
			Assert.Equal(1, Count(Text(editor), "xPump"));
			// The changed network is drawn anew, not over its old cells.
			Assert.Equal(1, All(gfx.Cells).Count(c => c.Text == "xPump"));
			Assert.Equal(1, All(gfx.Cells).Count(c => c.Text == "OR"));
			Run(editor, Undo);
			Assert.Equal(stBefore, Text(editor));
			find.Close();
		}
	}
}
