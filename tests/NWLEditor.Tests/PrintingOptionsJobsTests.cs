/*
 * xUnit tests that drive the network editor's options page the way a user would, then check that
 * the stored settings reach printing, network insertion, the View as IL command, option export and
 * import, and the pin group attribute check. SetOnOptionsPage creates the page's control, sets
 * named check boxes and combo boxes, and saves, so every setting reaches the option storage
 * through the page itself. Printing goes through MainForm.PrintPages, and pages are compared by
 * sampling their non-white pixels. Tests that change settings set them back afterwards, mostly in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLObject;
using Xunit;

namespace NWLEditor.Tests
{
	public class PrintingOptionsJobsTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so Host.Reset runs before each one.
		/// </summary>
		public PrintingOptionsJobsTests()
		{
			Host.Reset();
		}

		/// <summary>The option key of the network editor's display and behaviour options (IEC text editor sub key).</summary>
		private static IOptionKey EditorOptions
		{
			// The key is fetched again from the option storage on every access rather than cached
			// in a field.
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurUserNonRoaming).CreateSubKey("{E364D5B6-081C-495e-B183-7B798ACF5144}"); }
		}



		/// <summary>Opens the plug-in's options page as the start's Tools > Options does, sets the named controls and saves it.</summary>
		private static void SetOnOptionsPage(params object[] nameValuePairs)
		{
			// Setup must exist before the page can be created and saved.
			Assert.NotNull(Host.Setup);
			IOptionEditor page = new PELTELOR.ElreVia.NWLEditor.OptionEditor();
			using (Control control = page.CreateControl())
			{
				// The arguments alternate between a control name and its value. A check box needs
				// a bool and a combo box an int, or the casts below throw; an odd count throws at
				// i + 1.
				for (int i = 0; i < nameValuePairs.Length; i += 2)
				{
					// The search goes into nested containers such as tab pages, and Single fails
					// if the name is missing or appears twice.
					Control c = control.Controls.Find((string)nameValuePairs[i], true).Single();
					if (c is CheckBox)
					{
						((CheckBox)c).Checked = (bool)nameValuePairs[i + 1];
					}
					else
					{
						((ComboBox)c).SelectedIndex = (int)nameValuePairs[i + 1];
					}
				}
				string stMessage = null;
				Control failed = null;
				// Save reports a failure through the message and the failing control; the test
				// only accepts success.
				Assert.True(page.Save(control, ref stMessage, ref failed));
			}
		}

		/// <summary>Prints the editor as the start's print preview does (File > Print preview).</summary>
		private static List<Bitmap> Print(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Size pageSize)
		{
			// The printable area is the whole page from its origin, so no margin is left.
			return MainForm.PrintPages(editor, pageSize, new Rectangle(Point.Empty, pageSize));
		}

		private static int InkedPixels(Bitmap bmp)
		{
			int n = 0;
			// Only every second pixel in each direction is sampled: a 200 x 150 page gives 100 x
			// 75 = 7500 samples. Counts are therefore only comparable between pages of the same
			// size.
			for (int x = 0; x < bmp.Width; x += 2)
			{
				for (int y = 0; y < bmp.Height; y += 2)
				{
					// Any colour that is not exactly white counts as ink.
					if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
					{
						n++;
					}
				}
			}
			return n;
		}

		[Fact]
		public void PrintsThePouAsPosterAndScaledToFit()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			// The page is small enough that the program does not fit on a single page when printed
			// at full size.
			Size narrow = new Size(200, 150);

			SetOnOptionsPage("_fitMethodIconComboBox", 0);
			List<Bitmap> poster = Print(editor, narrow);
			SetOnOptionsPage("_fitMethodIconComboBox", 1);
			List<Bitmap> scaled = Print(editor, narrow);
			// The fit method goes back to index 0 so later tests start from the poster setting.
			SetOnOptionsPage("_fitMethodIconComboBox", 0);

			Assert.True(poster.Count > 1, "poster pages: " + poster.Count);
			Assert.True(scaled.Count < poster.Count, "scaled " + scaled.Count + " poster " + poster.Count);
			Assert.True(InkedPixels(poster[0]) > 0);
			Assert.True(InkedPixels(scaled[0]) > 0);
		}

		[Fact]
		public void PosterPrintAvoidsCutElementsAndMarksCutConnections()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Size page = new Size(260, 400);
			try
			{
				// All three are saved together so the baseline allows cut elements and draws no
				// marks.
				SetOnOptionsPage("_fitMethodIconComboBox", 0, "_avoidCutCheckBox", false, "_markConnectionsCheckBox", false);
				List<Bitmap> cut = Print(editor, page);
				SetOnOptionsPage("_avoidCutCheckBox", true);
				List<Bitmap> avoided = Print(editor, page);
				SetOnOptionsPage("_markConnectionsCheckBox", true);
				List<Bitmap> marked = Print(editor, page);
				// The AND box cut by the first page's edge moves onto the next page; the
				// connections that then cross the edge get marks.
				Assert.NotEqual(cut.Select(InkedPixels), avoided.Select(InkedPixels));
				Assert.True(marked.Sum(InkedPixels) > avoided.Sum(InkedPixels));
			}
			finally
			{
				SetOnOptionsPage("_avoidCutCheckBox", false, "_markConnectionsCheckBox", false);
			}
		}

		[Fact]
		public void OptionsPageReadsAndWritesEverySettingInTheOptionStorage()
		{
			Assert.NotNull(Host.Setup);
			IOptionEditor page = new PELTELOR.ElreVia.NWLEditor.OptionEditor();
			Dictionary<string, object> original = new Dictionary<string, object>();
			Dictionary<string, object> changed = new Dictionary<string, object>();
			using (Control control = page.CreateControl())
			{
				foreach (Control c in Host.All(control))
				{
					if (c is CheckBox)
					{
						original[c.Name] = ((CheckBox)c).Checked;
						changed[c.Name] = !((CheckBox)c).Checked;
					}
					else if (c is ComboBox)
					{
						ComboBox combo = (ComboBox)c;
						original[c.Name] = combo.SelectedIndex;
						// Check boxes are flipped and combo boxes move to the next index, wrapping
						// around: with two items, index 1 becomes 0.
						changed[c.Name] = (combo.SelectedIndex + 1) % combo.Items.Count;
					}
				}
			}
			// The page must hold exactly 23 of these controls, so adding or removing one fails
			// here until the count is updated.
			Assert.Equal(23, changed.Count);
			SetOnOptionsPage(changed.SelectMany(pair => new object[] { pair.Key, pair.Value }).ToArray());
			// The storage is read directly: a check box is stored as a bool and a combo box as its
			// index.
			Assert.Equal(changed["_showNetworkTitleCheckBox"], EditorOptions["ShowNetworkTitle"]);
			Assert.Equal(changed["_fitMethodIconComboBox"], EditorOptions["PrintFitMethod"]);

			// A fresh control loads its values from the storage, which proves the round trip.
			using (Control control = page.CreateControl())
			{
				foreach (KeyValuePair<string, object> pair in changed)
				{
					Control c = control.Controls.Find(pair.Key, true).Single();
					object shown = c is CheckBox ? (object)((CheckBox)c).Checked : ((ComboBox)c).SelectedIndex;
					// Equals compares the boxed values, so a bool stored where an int is shown
					// fails.
					Assert.True(pair.Value.Equals(shown), pair.Key);
				}
			}
			// Every setting is saved back to the value it had before the test.
			SetOnOptionsPage(original.SelectMany(pair => new object[] { pair.Key, pair.Value }).ToArray());
		}

		[Fact]
		public void OptionsPageShowsOutOfRangeStoredValuesAsTheFirstChoice()
		{
			// An older release stored 2 for the selection after insertion; the page offers 0 and 1.
			Assert.NotNull(Host.Setup);
			EditorOptions["AfterInsertionSelectFBD"] = 2;
			EditorOptions["PrintFitMethod"] = 2;
			try
			{
				using (Control control = new PELTELOR.ElreVia.NWLEditor.OptionEditor().CreateControl())
				{
					// The stored 2 lies outside the offered indices 0 and 1, so the first choice
					// is shown.
					Assert.Equal(0, ((ComboBox)control.Controls.Find("_afterInsertionSelectFBDComboBox", true).Single()).SelectedIndex);
					Assert.Equal(0, ((ComboBox)control.Controls.Find("_fitMethodIconComboBox", true).Single()).SelectedIndex);
				}
			}
			finally
			{
				// Deleting the values leaves the defaults in place for later tests.
				EditorOptions.DeleteValue("AfterInsertionSelectFBD");
				EditorOptions.DeleteValue("PrintFitMethod");
			}
		}

		[Fact]
		public void EditorFollowsTheOptionsPage()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			// The count taken here is the level the undo loop in finally returns to.
			int nNetworks = Host.Implementation(editor).NetworkList.Length;
			try
			{
				SetOnOptionsPage("_showNetworkTitleCheckBox", true);
				Host.Pump();
				// With titles on, the network's title text appears among the editor's cells.
				Assert.Contains(Host.All(Host.Gfx(editor).Cells).ToList(), c => c.Text == "Self-holding motor");

				// FBD: a new network holds an assignment; then its operand or the network is selected.
				SetOnOptionsPage("_defaultNetworkFBDContentComboBox", (int)FBDNetworkContentValues.Assignment, "_afterInsertionSelectFBDComboBox", 1);
				INetwork inserted = InsertNetwork(editor);
				Assert.Equal(1, inserted.NetworkItemCount);
				Assert.IsAssignableFrom<IBoxTreeAssign>(inserted.GetTree(0));
				long lSelected = SelectedItemId(editor);
				// The selection is an element inside the new network rather than the network
				// itself.
				Assert.NotEqual(inserted.Id, lSelected);
				Assert.NotNull(inserted.GetItemById(lSelected));

				SetOnOptionsPage("_afterInsertionSelectFBDComboBox", 0);
				inserted = InsertNetwork(editor);
				Assert.Equal(inserted.Id, SelectedItemId(editor));
			}
			finally
			{
				SetOnOptionsPage("_showNetworkTitleCheckBox", false, "_defaultNetworkFBDContentComboBox", 0, "_afterInsertionSelectFBDComboBox", 0);
				// Undo the inserted networks, as the Edit menu does.
				for (int i = Host.Implementation(editor).NetworkList.Length; i > nNetworks && editor.CanExecuteStandardCommand(Host.Undo); i--)
				{
					editor.ExecuteStandardCommand(Host.Undo);
					Host.Pump();
				}
				Assert.Equal(nNetworks, Host.Implementation(editor).NetworkList.Length);
			}
		}

		[Fact]
		public void ViewAsILFollowsEnableILUnlessTheCustomizationDecides()
		{
			Host.Open(Host.Setup.Project.ProgramGuid);
			ICommand viewAsIL = Host.Setup.Commands.OfType<PELTELOR.ElreVia.NWLEditor.ViewAsIL>().Single();
			IOEMCustomization customization = Host.Setup.Engine.OEMCustomization;
			try
			{
				// Without the OEM key the option decides (PLC_PRG has no IL network).
				Host.Setup.Engine.OEMCustomization = new OEMCustomization();
				SetOnOptionsPage("_enableILCheckBox", false);
				Assert.False(viewAsIL.Enabled);
				SetOnOptionsPage("_enableILCheckBox", true);
				Assert.True(viewAsIL.Enabled);
				// With IL enabled and no OEM key, the option is visible on its tab.
				Assert.True(ShownOnOptionsPage("_enableILCheckBox"));

				// The OEM key overrules the option, and the page hides the option when it disables IL.
				OEMCustomization disabled = new OEMCustomization();
				disabled.SetValue("NWL", "ImplementationDisabledIL", "1");
				Host.Setup.Engine.OEMCustomization = disabled;
				Assert.False(viewAsIL.Enabled);
				Assert.False(ShownOnOptionsPage("_enableILCheckBox"));
			}
			finally
			{
				// The customization object that was present before the test is restored.
				Host.Setup.Engine.OEMCustomization = customization;
				SetOnOptionsPage("_enableILCheckBox", false);
			}
		}

		/// <summary>Whether the named control shows when its tab of the options page is shown.</summary>
		private static bool ShownOnOptionsPage(string stName)
		{
			// A control reports Visible as true only when all its parents are shown, so the page
			// is placed on a form that is shown.
			using (Form form = new Form())
			{
				Control control = new PELTELOR.ElreVia.NWLEditor.OptionEditor().CreateControl();
				form.Controls.Add(control);
				Control c = control.Controls.Find(stName, true).Single();
				Control tab = c.Parent;
				// Walks up from the control to the tab page that holds it.
				while (!(tab is TabPage))
				{
					tab = tab.Parent;
				}
				((TabControl)tab.Parent).SelectedTab = (TabPage)tab;
				form.Show();
				return c.Visible;
			}
		}

		/// <summary>Inserts a network as the host's batch does; returns the new network.</summary>
		private static INetwork InsertNetwork(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			// The ids before insertion let the new network be picked out; Single fails if the
			// batch line adds none or more than one.
			HashSet<long> before = new HashSet<long>(Host.Implementation(editor).NetworkList.Select(n => n.Id));
			Host.Setup.RunBatchLine("network insertnetwork");
			Host.Pump();
			return Host.Implementation(editor).NetworkList.Single(n => !before.Contains(n.Id));
		}

		/// <summary>The id of the element the editor has selected.</summary>
		private static long SelectedItemId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			long lPosition, lId;
			int nLength;
			short nOffset;
			editor.GetSelection(out lPosition, out nLength);
			// The selection position holds the element id together with an offset; only the id is
			// used.
			PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(lPosition, out lId, out nOffset);
			return lId;
		}

		[Fact]
		public void ExportsAndImportsTheNwlOptionSubtree()
		{
			SetOnOptionsPage("_enableILCheckBox", true);
			System.Xml.Linq.XElement export = Host.Setup.ExportOptions();
			// Only the NWL subtree: Enable IL, not the display options kept under another key.
			List<string> exported = export.Descendants("Value").Select(v => (string)v.Attribute("name")).ToList();
			Assert.Contains("EnableIL", exported);
			Assert.DoesNotContain("ShowNetworkTitle", exported);
			SetOnOptionsPage("_enableILCheckBox", false);
			// The export holds EnableIL as true, so importing it must undo the false saved just
			// before.
			Host.Setup.ImportOptions(export);
			using (Control control = new PELTELOR.ElreVia.NWLEditor.OptionEditor().CreateControl())
			{
				Assert.True(((CheckBox)control.Controls.Find("_enableILCheckBox", true).Single()).Checked);
			}
			SetOnOptionsPage("_enableILCheckBox", false);
		}

		[Fact]
		public void ImportingBringsBackAnOptionThatWasAtItsDefaultWhenExported()
		{
			// Separators at their default (shown) when exported: the export holds no value for them.
			System.Xml.Linq.XElement export = Host.Setup.ExportOptions();
			SetOnOptionsPage("_showNetworkSeparatorsCheckBox", false);
			// Import has to reset the separators even though the export holds no value for them.
			Host.Setup.ImportOptions(export);
			using (Control control = new PELTELOR.ElreVia.NWLEditor.OptionEditor().CreateControl())
			{
				Assert.True(((CheckBox)control.Controls.Find("_showNetworkSeparatorsCheckBox", true).Single()).Checked);
			}
		}

		[Fact]
		public void PinGroupAttributeGroupsTheInputsOfTheBox()
		{
			// FB_Motor's input xEnable carries {attribute 'pingroup' := 'Control'}; PLC_PRG calls fbMotor.
			Assert.Empty(Host.Setup.CheckAttributes(Host.Setup.Project.FunctionBlockGuid));
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			List<GfxCell> cells = Host.All(Host.Gfx(editor).Cells).ToList();
			// The box is found by its cell type name and a child cell that shows FB_Motor.
			GfxCell box = cells.Single(c => c.GetType().Name == "NWLBoxCell" && c.Cells.Cast<GfxCell>().Any(t => t.Text == "FB_Motor"));
			GfxCell group = cells.Single(c => c.GetType().Name == "NWLPinGroupCell");
			GfxCell pin = cells.Single(c => c.Text == "xEnable");
			Assert.True(box.AbsoluteBounds.Contains(group.AbsoluteBounds));
			// The grouped pin sits in the group, below its header.
			Assert.True(group.AbsoluteBounds.Contains(pin.AbsoluteBounds));
			Assert.True(pin.AbsoluteBounds.Top > group.AbsoluteBounds.Top);
		}

		[Fact]
		public void AttributeCheckRefusesAPinGroupWithoutName()
		{
			Guid guid = Guid.NewGuid();
			// Three inputs: a pingroup without a value, a dataflow attribute, and a pingroup with
			// a value. Only the first should raise an error.
			Host.Setup.LanguageModel.AddDeclaration(guid, Guid.Empty,
				"FUNCTION_BLOCK FB_Attributes\nVAR_INPUT\n\t{attribute 'pingroup'}\n\txNoGroup : BOOL;\n\t{attribute 'dataflow'}\n\txFlow : BOOL;\n\t{attribute 'pingroup' := 'Main'}\n\txMain : BOOL;\nEND_VAR\n", null);
			List<string> errors = Host.Setup.CheckAttributes(guid);
			Assert.Equal("FB_Attributes.xNoGroup: The attribute 'pingroup' needs a value.", Assert.Single(errors));
		}
	}
}
