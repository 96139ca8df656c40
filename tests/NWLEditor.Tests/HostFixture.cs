using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// The host's services are singletons of one process: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NWLEditor.Tests
{
	/// <summary>Opens a sample object in the network editor through the start's own setup.</summary>
	internal static class Host
	{
		public static HostSetup Setup => HostSetup.Start();

		// The start's Edit menu calls the editor with these (the plug-in's Common GUIDs).
		public static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		public static readonly Guid Redo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		public static readonly Guid Cut = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		public static readonly Guid Copy = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		public static readonly Guid Paste = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		public static readonly Guid Delete = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

		private static MainForm s_form;

		/// <summary>Opens the object in the start's main window and focuses its network editor.</summary>
		public static PELTELOR.ElreVia.NWLEditor.NWLEditor Open(Guid objectGuid)
		{
			if (s_form == null)
			{
				// A message box would wait for a click: the tests read the messages from the service instead.
				Setup.MessageService.ShowDialogs = false;
				s_form = new MainForm(Setup);
				s_form.Show();
			}
			IEditorView view = s_form.Open(objectGuid);
			Pump();
			s_form.FocusEditorInFront();
			Pump();
			return HostSetup.GetNWLEditor(view);
		}

		public static PELTELOR.ElreVia.NWLEditor.NWLEditor OpenProgram()
		{
			return Open(Setup.Project.ProgramGuid);
		}

		/// <summary>
		/// Each test starts on the project as loaded, whatever the tests before it did or how they ended:
		/// no dialog open, no key or button held, offline, no editor open (one opened anew is at zoom
		/// 100 % and scrolled to the top), the options as at start and the objects as first built.
		/// </summary>
		public static void Reset()
		{
			// A dialog left open, or one that closing an editor asks, is cancelled.
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (s, e) => CloseForms();
				timer.Start();
				CloseForms();
				string stHeld = ((Control.ModifierKeys & Keys.Control) != 0 ? " keyup ctrl" : "") + ((Control.ModifierKeys & Keys.Shift) != 0 ? " keyup shift" : "")
					+ ((Control.ModifierKeys & Keys.Alt) != 0 ? " keyup alt" : "") + (Control.MouseButtons != MouseButtons.None ? " mouseup 1" : "");
				if (stHeld.Length > 0)
				{
					System.Diagnostics.Process.Start("xdotool", stHeld).WaitForExit();
				}
				if (Setup.IsLoggedIn)
				{
					Setup.Logout();
				}
				for (int i = 0; s_form != null && i < 20 && Setup.Frame.Views.Any(v => v is IEditorView); i++)
				{
					((ToolStripMenuItem)s_form.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
					Application.DoEvents();
				}
				foreach (PELTELOR.ElreVia.Core.Options.OptionRoot root in Enum.GetValues(typeof(PELTELOR.ElreVia.Core.Options.OptionRoot)))
				{
					ClearOptions(PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(root));
				}
				Setup.Project.Restore();
			}
		}

		private static void CloseForms()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				if (form.Modal)
				{
					form.DialogResult = DialogResult.Cancel;
				}
				else if (form != s_form && form.Visible)
				{
					form.Close();
				}
			}
		}

		private static void ClearOptions(PELTELOR.ElreVia.Core.Options.IOptionKey key)
		{
			foreach (string stValue in key.ValueNames)
			{
				key.DeleteValue(stValue);
			}
			foreach (string stSubKey in key.SubKeyNames)
			{
				ClearOptions(key.CreateSubKey(stSubKey));
			}
		}

		/// <summary>
		/// Lets the window and the editor's update timer run, as the message loop would: at least 0.7 s,
		/// and until the editors shown have no update pending (for 20 s at most).
		/// </summary>
		public static void Pump()
		{
			DateTime end = DateTime.Now.AddMilliseconds(700);
			DateTime limit = DateTime.Now.AddSeconds(20);
			while (DateTime.Now < end || DateTime.Now < limit && s_form != null
				&& All(s_form).OfType<PELTELOR.ElreVia.NWLEditor.NWLEditor>().Any(e => e.Visible && (e.State.Update || e.State.UpdateSymbols)))
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>The network implementation the editor shows (its object to read).</summary>
		public static INWLImplementationObject Implementation(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			IMetaObject mo = editor.GetObjectToRead();
			return (INWLImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation;
		}

		// ---- the start's window: its menus and the modal dialogs ----

		public static MainForm MainWindow()
		{
			return s_form;
		}

		public static void ClickMenu(string stMenu, string stItem)
		{
			foreach (ToolStripItem menu in MainWindow().MainMenuStrip.Items)
			{
				if (menu.Text == stMenu)
				{
					foreach (ToolStripItem item in ((ToolStripMenuItem)menu).DropDownItems)
					{
						if (item.Text == stItem)
						{
							item.PerformClick();
							Host.Pump();
							return;
						}
					}
				}
			}
			throw new InvalidOperationException("no menu item " + stItem);
		}

		/// <summary>Runs the action on the modal dialog of type T once it shows (from a timer: the dialog blocks the caller).</summary>
		public static void WhileModal<T>(Action<T> action) where T : Form
		{
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal);
				if (dlg != null && dlg.Visible)
				{
					timer.Stop();
					timer.Dispose();
					action(dlg);
				}
			};
			timer.Start();
		}

		// ---- the editor's window parts, and Windows Forms' way of calling them ----

		public static GfxEdControl Gfx(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				GfxEdControl gfx = c as GfxEdControl ?? Gfx(c);
				if (gfx != null)
				{
					return gfx;
				}
			}
			return null;
		}

		/// <summary>The n-th (from 0) cell of the kind showing the text.</summary>
		public static GfxCell TextCell(GfxEdControl gfx, string stText, int n = 0, string stKind = "NWLTextCell")
		{
			foreach (GfxCell cell in All(gfx.Cells))
			{
				if (cell.Text == stText && cell.GetType().Name == stKind && n-- == 0)
				{
					return cell;
				}
			}
			throw new InvalidOperationException("no cell " + stText);
		}

		public static IEnumerable<GfxCell> All(GfxCellCollection cells)
		{
			foreach (GfxCell cell in cells)
			{
				yield return cell;
				foreach (GfxCell sub in All(cell.Cells))
				{
					yield return sub;
				}
			}
		}

		public static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control sub in All(c))
				{
					yield return sub;
				}
			}
		}

		public static void Raise(Control control, string stMethod, EventArgs e)
		{
			MethodInfo m = typeof(Control).GetMethod(stMethod, BindingFlags.Instance | BindingFlags.NonPublic);
			m.Invoke(control, new object[] { e });
		}

		/// <summary>A click at a canvas point: mouse down, up and click, as Windows Forms sends them.</summary>
		public static void Click(GfxEdControl gfx, Point ptCanvas, MouseButtons button = MouseButtons.Left)
		{
			Point pt = gfx.RectangleToControl(new Rectangle(ptCanvas, new Size(1, 1))).Location;
			MouseEventArgs e = new MouseEventArgs(button, 1, pt.X, pt.Y, 0);
			Raise(gfx, "OnMouseDown", e);
			Raise(gfx, "OnMouseUp", e);
			Raise(gfx, "OnClick", e);
			Raise(gfx, "OnMouseClick", e);
		}

		/// <summary>A left click on the cell's middle.</summary>
		public static void Click(GfxEdControl gfx, GfxCell cell)
		{
			Rectangle r = cell.AbsoluteBounds;
			Click(gfx, new Point(r.Left + r.Width / 2, r.Top + r.Height / 2));
		}

		/// <summary>
		/// Real mouse and key events as a user gives them: xdotool sends them to the X server while the
		/// message loop runs, the control's window in front, until they are sent and have done what the
		/// caller waits for.
		/// </summary>
		public static void Xdotool(Control control, string stScript, Func<bool> done = null)
		{
			// Windows that other tests left open must not lie over the control.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				if (form != control.FindForm())
					form.Hide();
			control.FindForm().Activate();
			Pump();
			// A message loop of its own, not DoEvents: only the loop hands the keys to the menus' shortcuts and the dialog keys.
			// It runs until the events have done what they are for (for 20 s at most).
			System.Diagnostics.Process xdotool = System.Diagnostics.Process.Start("xdotool", stScript);
			DateTime limit = DateTime.Now.AddSeconds(20);
			using (ApplicationContext loop = new ApplicationContext())
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += (s, e) => { if (xdotool.HasExited && (done == null || done() || DateTime.Now > limit)) loop.ExitThread(); };
				timer.Start();
				Application.Run(loop);
			}
			Pump();
		}

		// ---- batch lines and the focus, as the start's batch, a find and a click set them ----

		public static ICommand Command(string stLine)
		{
			string[] rest;
			return Setup.FindBatchCommand(stLine.Split(' '), out rest);
		}

		public static void Run(string stLine)
		{
			Setup.RunBatchLine(stLine);
			Pump();
		}

		/// <summary>Focuses an element as the host's find or message jump does (editor.Select).</summary>
		public static void Focus(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, long id, long code)
		{
			editor.Select(PositionHelper.CombinePosition(id | code, 0), -1);
			Pump();
		}

		/// <summary>Focuses the leftmost or rightmost cell of a kind with a tag (-1: any), as a click on it does.</summary>
		public static void FocusCell(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, string stKind, long tag, bool bRightmost)
		{
			GfxEdControl g = Gfx(editor);
			GfxCell found = null;
			foreach (var c in All(g.Cells))
				if (c.GetType().Name == stKind && (tag == -1 || c.Tag is long && (long)c.Tag == tag)
					&& (found == null || (bRightmost ? c.AbsoluteBounds.X > found.AbsoluteBounds.X : c.AbsoluteBounds.X < found.AbsoluteBounds.X)))
					found = c;
			Assert.NotNull(found);
			g.Focus();
			g.FocusedCell = found;
			Pump();
		}

		/// <summary>A tree and the trees below it (assignment value, box inputs).</summary>
		public static IEnumerable<IBoxTree> Trees(IBoxTree t)
		{
			if (t == null)
				yield break;
			yield return t;
			var children = new List<IBoxTree>();
			if (t is IBoxTreeAssign) children.Add(((IBoxTreeAssign)t).RValue);
			else if (t is IBoxTreeBox) children.AddRange(((IBoxTreeBox)t).InputItemList);
			foreach (var c in children)
				foreach (var d in Trees(c))
					yield return d;
		}
	}
}
