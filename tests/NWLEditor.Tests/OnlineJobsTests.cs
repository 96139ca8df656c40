/*
 * Drives online mode in two ways: through items of the start window's Online menu, clicked by
 * their exact text, and through the graphic control's protected mouse handlers, invoked by
 * reflection. It then checks monitoring cells, prepared and forced values, breakpoints, the halt
 * marker, flow control and instance paths. Cells are found by walking the cell tree depth-first
 * and matching type names and reflected properties such as Online and MonitoringCell. A modal
 * write or force dialog is answered by a timer that is armed before the action that opens it. The
 * constructor resets Host, and Dispose logs out, so each test starts offline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using Xunit;
using Editor = PELTELOR.ElreVia.NWLEditor.NWLEditor;

namespace NWLEditor.Tests
{
	/// <summary>Online mode through the start's Online menu: monitoring, writing and forcing, breakpoints, instances.</summary>
	public class OnlineJobsTests : IDisposable
	{
		public OnlineJobsTests()
		{
			Host.Reset();
		}

		public void Dispose()
		{
			// Logs out only when still logged in, so a test that failed mid-way does not leave the
			// next one online.
			if (Host.Setup.IsLoggedIn)
			{
				ClickOnline("Log&out");
			}
		}

		// ---- helpers: the start's window, its Online menu, the editor's cells, the mouse ----

		private static MainForm Form => Application.OpenForms.OfType<MainForm>().First();

		private static ToolStripMenuItem OnlineItem(string stText)
		{
			// Both the menu and the item are matched by text including the "&" mnemonic, so
			// "Log&out" and "&Login" must be spelled exactly.
			ToolStripMenuItem online = Form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "&Online");
			return online.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == stText);
		}

		/// <summary>Clicks an item of the start's Online menu, as the user does.</summary>
		private static void ClickOnline(string stText)
		{
			OnlineItem(stText).PerformClick();
			Host.Pump();
		}

		private static Editor OpenOnline()
		{
			Editor editor = Host.Open(Host.Setup.Project.ProgramGuid);
			ClickOnline("&Login");
			return editor;
		}

		private static GfxEdControl Gfx(Editor editor) => editor.Controls.OfType<GfxEdControl>().First();

		/// <summary>
		/// Pre-order traversal: each cell is yielded before all of its nested cells.
		/// </summary>
		private static IEnumerable<GfxCell> AllCells(IEnumerable<GfxCell> cells)
		{
			foreach (GfxCell cell in cells)
			{
				yield return cell;
				foreach (GfxCell inner in AllCells(cell.Cells))
				{
					yield return inner;
				}
			}
		}

		/// <summary>
		/// Reads a public or non-public instance property by name.
		/// </summary>
		private static object Get(object obj, string stProperty) =>
			obj.GetType().GetProperty(stProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);

		/// <summary>The cells that show the monitored value of the variable (in network order).</summary>
		private static List<GfxCell> MonitoringCells(Editor editor, string stVariable)
		{
			// A cell qualifies when its type name contains "Monitoring", its Online value has a
			// VarRef, and the watch expression equals the variable name, ignoring case.
			return AllCells(Gfx(editor).Cells).Where(c => c.GetType().Name.Contains("Monitoring")
				&& Get(c, "Online") is INWLOnlineValue online && online.VarRef != null
				&& string.Equals(online.VarRef.WatchExpression.ToString(), stVariable, StringComparison.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>
		/// Text of the first matching cell; throws when the variable has no monitoring cell.
		/// </summary>
		private static string Shown(Editor editor, string stVariable) => MonitoringCells(editor, stVariable)[0].Text;

		private static List<GfxCell> NetworkCells(Editor editor) =>
			Gfx(editor).Cells.Cast<GfxCell>().Where(c => c.GetType().Name == "NWLNetworkCell").ToList();

		/// <summary>The control's own mouse handling at the middle of the cell (clicks 2: a double click).</summary>
		private static void Mouse(Editor editor, GfxCell cell, int nClicks)
		{
			GfxEdControl gfx = Gfx(editor);
			// Aims at the centre of the cell in control coordinates. For bounds at x 10 with width
			// 40, the click goes to x 30.
			Rectangle r = gfx.RectangleToControl(cell.AbsoluteBounds);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
			for (int i = 0; i < nClicks; i++)
			{
				Raise(gfx, "OnMouseDown", e);
				// The first pass raises a click and the second a double click, in the order
				// Windows sends them.
				Raise(gfx, i == 0 ? "OnClick" : "OnDoubleClick", e);
				Raise(gfx, "OnMouseUp", e);
				// the message loop idles between the clicks
				Application.RaiseIdle(EventArgs.Empty);
			}
			Host.Pump();
		}

		/// <summary>
		/// Invokes the protected On* handler that Control declares.
		/// </summary>
		private static void Raise(Control control, string stMethod, EventArgs e) =>
			typeof(Control).GetMethod(stMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });

		private static ICommand Command(string stBatch) =>
			Host.Setup.Commands.First(c => c.BatchCommand != null && c.BatchCommand.Length == 2 && c.BatchCommand[1] == stBatch);

		/// <summary>The sample network of that title in the model.</summary>
		private static INetwork Network(Editor editor, string stTitle) =>
			Host.Implementation(editor).NetworkList.First(n => n.Title == stTitle);

		/// <summary>The cell that shows the item (its tag holds the item id in the lower 44 bits).</summary>
		private static GfxCell CellOf(Editor editor, INWLItem item) =>
			AllCells(Gfx(editor).Cells).First(c => c.Tag is long && ((long)c.Tag & 0xFFFFFFFFFFF) == item.Id && (c.GetType().Name == "NWLBoxCell" || c.GetType().Name == "NWLNetworkCell"));

		/// <summary>The first box of the network that matches.</summary>
		private static IBoxTreeBox Box(INetwork network, Func<IBoxTreeBox, bool> match) =>
			Enumerable.Range(0, 1000).Select(i => network.GetItemById(i) as IBoxTreeBox).First(b => b != null && match(b));

		/// <summary>The OR box of the first sample network.</summary>
		private static GfxCell OrBox(Editor editor) => CellOf(editor, (INWLItem)Box(Network(editor, "Self-holding motor"), b => b.BoxType == "OR"));

		private static PELTELOR.ElreVia.Core.Online.IOnlineVarRef Watch(GfxCell monitoringCell) =>
			(PELTELOR.ElreVia.Core.Online.IOnlineVarRef)Get(Get(monitoringCell, "Online"), "OnlineVarRef");

		/// <summary>Answers the write/force dialog that the next action opens: types the value or picks the choice and presses OK (neither: Cancel).</summary>
		private static void AnswerDialog(string stValue, string stChoice = null)
		{
			// The timer must be started before the action, because the action blocks in the modal
			// loop and the ticks run inside it. It polls every 50 ms until a modal form exists.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (dlg == null)
				{
					return;
				}
				// The timer is stopped on the first dialog found, so it answers only one dialog.
				timer.Stop();
				timer.Dispose();
				if (stValue == null && stChoice == null)
				{
					dlg.DialogResult = DialogResult.Cancel;
					return;
				}
				if (stChoice != null)
				{
					dlg.Controls.OfType<RadioButton>().First(r => r.Text == stChoice).Checked = true;
				}
				else
				{
					dlg.Controls.OfType<TextBox>().First().Text = stValue;
				}
				// Setting DialogResult on a modal form closes it.
				dlg.DialogResult = DialogResult.OK;
			};
			timer.Start();
		}

		// ---- the jobs ----

		[Fact]
		public void GoingOnlineAndOfflineSwitchesTheEditorAndEditingRefusesWhileOnline()
		{
			Editor editor = Host.Open(Host.Setup.Project.ProgramGuid);
			// Offline, selecting the OR box enables the editing commands whose state is checked
			// next.
			Mouse(editor, OrBox(editor), 1);
			Assert.True(Command("insertinput").Enabled);
			Assert.True(Command("repair").Enabled);
			Assert.True(editor.CanExecuteStandardCommand(Host.Delete));

			ClickOnline("&Login");
			// Logging in binds the editor to the active application, at the program's instance
			// path.
			Assert.Equal(Host.Setup.HostProject.ActiveApplication, editor.OnlineState.OnlineApplication);
			Assert.Equal("Application.PLC_PRG", editor.OnlineState.InstancePath);
			Assert.NotEmpty(MonitoringCells(editor, "xStart"));
			Assert.False(Command("insertinput").Enabled);
			Assert.False(Command("repair").Enabled);
			Assert.False(editor.CanExecuteStandardCommand(Host.Delete));
			Assert.False(editor.CanExecuteStandardCommand(Host.Cut));

			ClickOnline("Log&out");
			// After logout the instance path is null and the monitoring cells are gone.
			Assert.Null(editor.OnlineState.InstancePath);
			Assert.Empty(MonitoringCells(editor, "xStart"));
			Assert.True(Command("insertinput").Enabled);
		}

		[Fact]
		public void MonitoringShowsValuesAndPowerFlowAndFollowsTheDevice()
		{
			Editor editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Host.Setup.RunBatchLine("network viewasladder");
			try
			{
				ClickOnline("&Login");
				Assert.Equal("0", Shown(editor, "nCount"));
				Assert.Equal("T#2s", Shown(editor, "tDelay"));
				// the negated contact xStop keeps its "/" and shows its FALSE inverted
				GfxCell stop = (GfxCell)Get(Host.TextCell(Gfx(editor), "xStop"), "MonitoringCell");
				Assert.Equal('/', Get(stop, "ContactModifier"));
				Assert.Equal(Color.Blue, stop.BackColor);
				// The highest main connector cell is taken as the coil input. It carries 0 while
				// xStart is FALSE.
				GfxCell coilInput = AllCells(Gfx(editor).Cells).Where(c => c.GetType().Name == "NWLMainConnectorCell").OrderBy(c => c.AbsoluteBounds.Y).First();
				Assert.Equal(0u, ((INWLOnlineValue)Get(coilInput, "Online")).Value);

				// the device's value changes (another client writes it): contact value and power flow follow
				var other = Host.Setup.OnlineManager.CreateWatch(Host.Setup.LanguageModel.GetVarReference(Host.Setup.HostProject.ActiveApplication,
					"Application.PLC_PRG", "xStart", Host.Setup.ProjectHandle, editor.ObjectGuid));
				// TRUE is prepared on a separate watch and written, so the editor sees the change
				// come from the device.
				other.PreparedValue = true;
				Host.Setup.OnlineManager.WriteValues(Host.Setup.HostProject.ActiveApplication);
				Host.Pump();
				Assert.Equal(1u, ((INWLOnlineValue)Get(MonitoringCells(editor, "xStart")[0], "Online")).Value);
				coilInput = AllCells(Gfx(editor).Cells).Where(c => c.GetType().Name == "NWLMainConnectorCell").OrderBy(c => c.AbsoluteBounds.Y).First();
				Assert.Equal(1u, ((INWLOnlineValue)Get(coilInput, "Online")).Value);
				// The extra watch is released so it does not outlive the test.
				other.Release();
			}
			finally
			{
				// Logs out first, then restores the FBD view that later tests expect.
				ClickOnline("Log&out");
				Host.Setup.RunBatchLine("network viewasfbd");
			}
		}

		[Fact]
		public void PreparedValuesAreWrittenAndForcedFromTheOnlineMenu()
		{
			Editor editor = OpenOnline();
			Assert.Equal("FALSE", Shown(editor, "xStart"));
			// A double click on a BOOL cell prepares TRUE, shown after the current value in angle
			// brackets.
			Mouse(editor, MonitoringCells(editor, "xStart")[0], 2);
			Assert.Equal("FALSE<TRUE>", Shown(editor, "xStart"));
			ClickOnline("&Write values");
			// Writing applies the prepared value without forcing it.
			Assert.Equal("TRUE", Shown(editor, "xStart"));
			Assert.False(Watch(MonitoringCells(editor, "xStart")[0]).Forced);

			Mouse(editor, MonitoringCells(editor, "xStop")[0], 2);
			// Forcing marks the watch as forced, and the shown text then starts with a space.
			ClickOnline("&Force values");
			Assert.Equal(" TRUE", Shown(editor, "xStop"));
			Assert.True(Watch(MonitoringCells(editor, "xStop")[0]).Forced);
		}

		[Fact]
		public void AForcedBoolIsReleasedThroughTheDialog()
		{
			Editor editor = OpenOnline();
			Mouse(editor, MonitoringCells(editor, "xMotor")[0], 2);
			ClickOnline("&Force values");
			Assert.True(Watch(MonitoringCells(editor, "xMotor")[0]).Forced);

			// a forced BOOL does not cycle: the dialog offers to release the force
			AnswerDialog(null, "Release the force and restore the value");
			Mouse(editor, MonitoringCells(editor, "xMotor")[0], 2);
			// The prepared value becomes the UnforceAndRestore sentinel.
			Assert.Same(PELTELOR.ElreVia.Core.Online.PreparedValues.UnforceAndRestore, Watch(MonitoringCells(editor, "xMotor")[0]).PreparedValue);
			Assert.Equal(" TRUE<UnforceRestore>", Shown(editor, "xMotor"));
			ClickOnline("&Force values");
			Assert.False(Watch(MonitoringCells(editor, "xMotor")[0]).Forced);
			// After the release, every cell of xMotor shows FALSE again, not only the one that was
			// clicked.
			Assert.All(MonitoringCells(editor, "xMotor"), c => Assert.Equal("FALSE", c.Text));
		}

		[Fact]
		public void BoolPreparationCyclesTrueFalseNoneAndOtherTypesGoThroughTheDialog()
		{
			Editor editor = OpenOnline();
			List<string> shown = new List<string>();
			for (int i = 0; i < 3; i++)
			{
				// Three double clicks prepare TRUE, then FALSE, then nothing.
				Mouse(editor, MonitoringCells(editor, "xDone")[0], 2);
				shown.Add(Shown(editor, "xDone"));
			}
			Assert.Equal(new[] { "FALSE<TRUE>", "FALSE<FALSE>", "FALSE" }, shown);

			// nCount is not a BOOL, so the double click opens the dialog; Cancel leaves nothing
			// prepared.
			AnswerDialog(null);
			Mouse(editor, MonitoringCells(editor, "nCount")[0], 2);
			Assert.Null(Watch(MonitoringCells(editor, "nCount")[0]).PreparedValue);
			// Entering "42" prepares it, and writing shows 42 in every cell of nCount.
			AnswerDialog("42");
			Mouse(editor, MonitoringCells(editor, "nCount")[0], 2);
			ClickOnline("&Write values");
			Assert.All(MonitoringCells(editor, "nCount"), c => Assert.Equal("42", c.Text));
		}

		[Fact]
		public void BreakpointsAreSetShownRemovedAndTheHaltMarked()
		{
			Editor editor = OpenOnline();
			Mouse(editor, OrBox(editor), 1);
			ClickOnline("Toggle &breakpoint");
			// All breakpoints of this object in the active application, with a null last argument.
			IBP[] bps = Host.Setup.BPManager.GetBreakpoints(Host.Setup.HostProject.ActiveApplication, Host.Setup.ProjectHandle, editor.ObjectGuid, null);
			Assert.Single(bps);
			GfxCell network = CellOf(editor, Network(editor, "Self-holding motor"));
			Assert.Equal(1, BreakpointCount(network));
			// The sum over all network cells proves that no other network shows a breakpoint.
			Assert.Equal(1, NetworkCells(editor).Sum(BreakpointCount));

			ClickOnline("&Halt at breakpoint");
			// Only the network holding the breakpoint is marked as the current execution position.
			Assert.Equal(new[] { network }, NetworkCells(editor).Where(c => (bool)Get(c, "HasCurrentExecutionPosition")));

			Mouse(editor, OrBox(editor), 1);
			ClickOnline("Toggle &breakpoint");
			// Toggling on the same box again removes the breakpoint and its marker.
			Assert.Empty(Host.Setup.BPManager.GetBreakpoints(Host.Setup.HostProject.ActiveApplication, Host.Setup.ProjectHandle, editor.ObjectGuid, null));
			Assert.Equal(0, NetworkCells(editor).Sum(BreakpointCount));
			ClickOnline("&Halt at breakpoint");
			Assert.All(NetworkCells(editor), c => Assert.False((bool)Get(c, "HasCurrentExecutionPosition")));

			// on a function block call box (it has an instance) as well
			GfxCell delay = CellOf(editor, Network(editor, "Delay"));
			Mouse(editor, CellOf(editor, (INWLItem)Box(Network(editor, "Delay"), b => b.BoxType == "TON")), 1);
			ClickOnline("Toggle &breakpoint");
			Assert.Equal(1, BreakpointCount(delay));
			ClickOnline("&Halt at breakpoint");
			Assert.Equal(new[] { delay }, NetworkCells(editor).Where(c => (bool)Get(c, "HasCurrentExecutionPosition")));
			// the halt is marked on the box (a rectangle around it), not on the whole network
			Assert.True(((Rectangle)delay.GetType().GetField("_rCurrentExecution", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(delay)).Width > 0);
		}

		[Fact]
		public void BreakpointsStayWithTheDeviceAndShowAgainAtLogin()
		{
			Editor editor = OpenOnline();
			Mouse(editor, OrBox(editor), 1);
			ClickOnline("Toggle &breakpoint");
			ClickOnline("Log&out");
			// Offline, no breakpoint is shown and the toggle is disabled.
			Assert.Equal(0, NetworkCells(editor).Sum(BreakpointCount));
			Assert.False(OnlineItem("Toggle &breakpoint").Enabled);

			ClickOnline("&Login");
			// After logging in again, the breakpoint that stayed on the device is shown.
			Assert.Equal(1, BreakpointCount(CellOf(editor, Network(editor, "Self-holding motor"))));
			Mouse(editor, OrBox(editor), 1);
			ClickOnline("Toggle &breakpoint");
			Assert.Equal(0, NetworkCells(editor).Sum(BreakpointCount));
		}

		private static int BreakpointCount(GfxCell networkCell)
		{
			object list = Get(networkCell, "BreakPointList");
			// Invokes List() on the network cell's BreakPointList and counts what it returns.
			return ((System.Collections.IEnumerable)list.GetType().GetMethod("List").Invoke(list, null)).Cast<object>().Count();
		}

		[Fact]
		public void FlowControlShowsWhatTheStoppedDeviceDidNotReach()
		{
			Editor editor = OpenOnline();
			ClickOnline("Flow &control");
			List<GfxCell> monitored = AllCells(Gfx(editor).Cells).Where(c => c.GetType().Name == "NWLMonitoringTextCell").ToList();
			Assert.NotEmpty(monitored);
			// With flow control on, every monitoring text cell reports FlowNotReached.
			Assert.All(monitored, c => Assert.Equal(FlowControlState.FlowNotReached, ((INWLOnlineValue)Get(c, "Online")).FlowState));

			ClickOnline("Flow &control");
			monitored = AllCells(Gfx(editor).Cells).Where(c => c.GetType().Name == "NWLMonitoringTextCell").ToList();
			// Switching flow control off again returns them to Monitored.
			Assert.All(monitored, c => Assert.Equal(FlowControlState.Monitored, ((INWLOnlineValue)Get(c, "Online")).FlowState));
		}

		[Fact]
		public void AnEditorOpenedWhileOnlineIsOnline()
		{
			OpenOnline();
			Editor fb = Host.Open(Host.Setup.Project.FunctionBlockGuid);
			// An editor opened after login starts online at the function block's own application
			// path.
			Assert.Equal("Application.FB_Motor", fb.OnlineState.InstancePath);
			Assert.Equal("FALSE", Shown(fb, "xEnable"));
		}

		[Fact]
		public void DoubleClickOnAFunctionBlockBoxOpensItAtItsInstance()
		{
			// FB_Motor's editor is closed first, so that the double-click opens it anew.
			Host.Open(Host.Setup.Project.FunctionBlockGuid);
			// Closes the function block editor, which is the one in front.
			Host.ClickMenu("&File", "&Close editor");
			Editor editor = OpenOnline();
			Mouse(editor, CellOf(editor, (INWLItem)Box(Network(editor, "Motor block"), b => b.BoxType == "FB_Motor")), 2);
			// The editor now in front is the function block, opened at the path of the fbMotor
			// instance.
			Editor fb = HostSetup.GetNWLEditor(Host.Setup.Frame.EditorViewInFront);
			Assert.Equal(Host.Setup.Project.FunctionBlockGuid, fb.ObjectGuid);
			Assert.Equal("Application.PLC_PRG.fbMotor", fb.OnlineState.InstancePath);
		}

		[Fact]
		public void DoubleClickOnABoxWhoseEditorIsOpenBringsItToTheFrontAtItsInstance()
		{
			// FB_Motor's editor is open, at Application.FB_Motor, behind PLC_PRG's.
			Editor editor = OpenOnline();
			Editor fb = Host.Open(Host.Setup.Project.FunctionBlockGuid);
			// Opening the program again puts its editor in front of the function block's.
			Host.Open(Host.Setup.Project.ProgramGuid);
			Mouse(editor, CellOf(editor, (INWLItem)Box(Network(editor, "Motor block"), b => b.BoxType == "FB_Motor")), 2);
			// The same editor object is reused, shown in the selected tab, and moved to the
			// instance path.
			Assert.Same(fb, HostSetup.GetNWLEditor(Host.Setup.Frame.EditorViewInFront));
			Assert.Contains(fb, Host.All(Host.All(Form).OfType<TabControl>().First().SelectedTab));
			Assert.Equal("Application.PLC_PRG.fbMotor", fb.OnlineState.InstancePath);
		}

		[Fact]
		public void InstancePreselectionOfAFunctionBlockBox()
		{
			Editor editor = Host.Open(Host.Setup.Project.ProgramGuid);
			// the box of the network's instance call, as the model holds it
			IBoxTreeBox call = Box(Network(editor, "Delay"), b => b.Instance.OperandExpr == "tonDelay");
			Mouse(editor, CellOf(editor, (INWLItem)call), 1);
			editor.GetSelection(out long nPosition, out int nLength);
			ISupportOnlineInstancePreselection preselection = editor;
			// Offline, both the instance path and the preselected type are empty strings.
			Assert.Equal(string.Empty, preselection.GetInstancePath(nPosition));
			Assert.Equal(string.Empty, preselection.GetPreselectedType(nPosition));

			ClickOnline("&Login");
			// Online, the path is the call's instance operand and the type is its box type.
			Assert.Equal(call.Instance.OperandExpr, preselection.GetInstancePath(nPosition));
			Assert.Equal(call.BoxType, preselection.GetPreselectedType(nPosition));
			Assert.Equal("tonDelay", preselection.GetInstancePath(nPosition));
		}
	}
}
