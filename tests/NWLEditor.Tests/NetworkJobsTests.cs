/*
 * Runs the network editor's network commands on the sample program through the batch lines the
 * menus use (Host.Setup.RunBatchLine), then checks the result in three places: the
 * implementation's NetworkList, the graphic cells and the language model snippets. Helpers select
 * a network by its index, edit header texts in place, fill and confirm the go-to dialog, and read
 * or set the plug-in's Strings table and Options singleton by reflection. Options and view modes
 * are one shared set for all tests. Any test that changes them restores the empty-line content,
 * the FBD view or the hidden header rows in a finally block, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.BasicNWLEditor;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;
using static NWLEditor.Tests.Host;
using Editor = PELTELOR.ElreVia.NWLEditor.NWLEditor;

namespace NWLEditor.Tests
{
	/// <summary>Networks and views of the sample program (PLC_PRG), run as the start runs them.</summary>
	public class NetworkJobsTests
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so Host.Reset runs before each one.
		/// </summary>
		public NetworkJobsTests()
		{
			Host.Reset();
		}

		// The element kinds of the network header (bits 44-47 of a position).
		private const long Title = 0x00100000000000L;
		/// <summary>
		/// ORing one of these kinds onto a network id gives the position of that header element.
		/// The id sits in the lower 44 bits, so the OR leaves it intact. These values are passed to
		/// EditInPlace and compared with cell tags.
		/// </summary>
		private const long Label = 0x00200000000000L;
		private const long Comment = 0x00700000000000L;

		[Fact]
		public void InsertNetworkAddsANetwork()
		{
			// No network is selected here; the test only checks that the command adds exactly one
			// network.
			var program = Host.Setup.Project.ProgramGuid;
			var editor = Host.Open(program);
			int nBefore = Host.Implementation(editor).NetworkList.Length;
			Host.Setup.RunBatchLine("network insertnetwork");
			Assert.Equal(nBefore + 1, Host.Implementation(editor).NetworkList.Length);
		}

		[Fact]
		public void InsertNetworkAboveAndBelowTheSelectedOne()
		{
			Editor editor = OpenProgram();
			INetwork[] before = Networks(editor);
			// With network 1 selected, insertnetwork inserts above it. Starting from [A,B,C], the
			// list becomes [A,N,B,C], so B moves to index 2.
			SelectNetwork(editor, 1);
			Host.Setup.RunBatchLine("network insertnetwork");
			INetwork[] after = Networks(editor);
			Assert.Equal(before.Length + 1, after.Length);
			Assert.Equal(before[1].Id, after[2].Id);

			// Index 2 is B again. Inserting below gives [A,N,B,M,C]: B stays at index 2, and M,
			// not C, is at index 3.
			SelectNetwork(editor, 2);
			Host.Setup.RunBatchLine("network insertnetworkbelow");
			after = Networks(editor);
			Assert.Equal(before.Length + 2, after.Length);
			Assert.Equal(before[1].Id, after[2].Id);
			Assert.NotEqual(before[2].Id, after[3].Id);

			// Below the last network (one past the end) appends.
			SelectNetwork(editor, after.Length - 1);
			Host.Setup.RunBatchLine("network insertnetworkbelow");
			Assert.Equal(after.Length + 1, Networks(editor).Length);
			// The old last network keeps its index; the new network is at index after.Length.
			Assert.Equal(after[after.Length - 1].Id, Networks(editor)[after.Length - 1].Id);
		}

		[Fact]
		public void NewNetworkHasTheDefaultContentOfTheView()
		{
			Editor editor = OpenProgram();
			// Networks with empty operands cannot be converted between the views: the messages are kept, not shown.
			Host.Setup.MessageService.ShowDialogs = false;
			try
			{
				// A new network's content comes from the option of the view that is active when it
				// is inserted, so all three options are set first.
				SetOption("DefaultFBDNetworkContent", (int)FBDNetworkContentValues.Assignment);
				SetOption("DefaultLDNetworkContent", (int)LDNetworkContentValues.EmptyBox);
				SetOption("DefaultILNetworkContent", (int)ILNetworkContentValues.LD_ST);

				SelectNetwork(editor, 0);
				Host.Setup.RunBatchLine("network insertnetworkbelow");
				// In FBD, the Assignment content makes the first tree of the new network an
				// assignment.
				Assert.IsAssignableFrom<IBoxTreeAssign>(Networks(editor)[1].GetTree(0));

				Host.Setup.RunBatchLine("network viewasladder");
				Host.Pump();
				SelectNetwork(editor, 0);
				Host.Setup.RunBatchLine("network insertnetworkbelow");
				// In LD, the EmptyBox content gives a box whose type is the placeholder "???".
				IBoxTreeBox box = Assert.IsAssignableFrom<IBoxTreeBox>(Networks(editor)[1].GetTree(0));
				Assert.Equal("???", box.BoxType);

				Host.Setup.RunBatchLine("network viewasil");
				Host.Pump();
				SelectNetwork(editor, 0);
				Host.Setup.RunBatchLine("network insertnetworkbelow");
				INetworkWithIL il = (INetworkWithIL)Networks(editor)[1];
				// In IL, the LD_ST content gives exactly two lines, with the operators LD and ST
				// in that order.
				Assert.Equal(new[] { "LD", "ST" }, Enumerable.Range(0, il.ILLineCount).Select(i => il.GetILLine(i).Operator).ToArray());
			}
			finally
			{
				// The defaults are put back, then the FBD view is restored, and the dialogs are
				// switched on last.
				SetOption("DefaultFBDNetworkContent", (int)FBDNetworkContentValues.EmptyLine);
				SetOption("DefaultLDNetworkContent", (int)LDNetworkContentValues.EmptyLine);
				SetOption("DefaultILNetworkContent", (int)ILNetworkContentValues.EmptyLine);
				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
				Host.Setup.MessageService.ShowDialogs = true;
			}
		}

		[Fact]
		public void CommentNetworkOutAndIn()
		{
			Editor editor = OpenProgram();
			SelectNetwork(editor, 0);
			// The starting state is read rather than assumed, so the test holds whether or not
			// network 0 begins commented out.
			bool bBefore = Networks(editor)[0].OutCommented;
			Host.Setup.RunBatchLine("network togglenetworkoutcomment");
			Assert.Equal(!bBefore, Networks(editor)[0].OutCommented);
			// A commented-out network gives no code to the language model.
			Assert.DoesNotContain(Rung1, Model(editor));
			// The network stays selected, so the same command turns it back.
			Host.Setup.RunBatchLine("network togglenetworkoutcomment");
			Assert.Equal(bBefore, Networks(editor)[0].OutCommented);
			Assert.Contains(Rung1, Model(editor));
		}

		/// <summary>
		/// The ST form of the first sample network. Model must contain it exactly while that
		/// network is active.
		/// </summary>
		private const string Rung1 = "xMotor := AND(OR(xStart, xMotor), NOT xStop);";

		/// <summary>The implementation's language model, plain and structured, as the language model dialog shows it.</summary>
		private static string Model(Editor editor)
		{
			INWLImplementationObject impl = Host.Implementation(editor);
			// Both forms are joined with a newline, so one Contains check passes if either form
			// holds the text. The structured snippet is requested with a null argument.
			return ((ILanguageModelSnippetProvider)impl).GetImplementationSnippet() + "\n" + ((IStructuredLanguageModelSnippetProvider)impl).GetStructuredImplementationSnippet(null);
		}

		[Fact]
		public void InsertLabelThenEditTitleCommentAndLabelInPlace()
		{
			Editor editor = OpenProgram();
			// Both header rows are switched on so that title and comment cells exist to be edited.
			SetOption("ShowNetworkTitle", true);
			SetOption("ShowNetworkComment", true);
			try
			{
				Host.Pump();
				SelectNetwork(editor, 2);
				Host.Setup.RunBatchLine("network insertlabel");
				// Network 2 starts without a label, so insertlabel sets the default text "Label".
				Assert.Equal("Label", Networks(editor)[2].Label);
				Host.Pump();

				long lId = Networks(editor)[2].Id;
				// Each header element is addressed by the network id ORed with its kind.
				EditInPlace(editor, lId | Title, "Counting");
				EditInPlace(editor, lId | Comment, "Counts every cycle");
				EditInPlace(editor, lId | Label, "Count");
				INetwork net = Networks(editor)[2];
				Assert.Equal("Counting", net.Title);
				Assert.Equal("Counts every cycle", net.Comment);
				Assert.Equal("Count", net.Label);
				// The network is shown once, with the new texts.
				GfxCell netCell = Gfx(editor).Cells[2];
				// Exactly one cell of the network may carry the new title, so repeated edits must
				// not show the network twice.
				Assert.Single(All(netCell.Cells), c => c.Text == "Counting");

				// A label that is there is never overwritten.
				SelectNetwork(editor, 2);
				Host.Setup.RunBatchLine("network insertlabel");
				Assert.Equal("Count", Networks(editor)[2].Label);
			}
			finally
			{
				SetOption("ShowNetworkTitle", false);
				SetOption("ShowNetworkComment", false);
			}
		}

		[Fact]
		public void GoToNetworkByNumberOrLabel()
		{
			Editor editor = OpenProgram();
			INetwork[] networks = Networks(editor);
			// Network 1 is given a label if it has none, so that the jump by label can be tested.
			if (networks[1].Label.Length == 0)
			{
				SelectNetwork(editor, 1);
				Host.Setup.RunBatchLine("network insertlabel");
			}
			string stLabel = Networks(editor)[1].Label;

			string stOutOfRange = null, stUnknown = null;
			bool bOkWhileWrong = true;
			GoTo(dlg =>
			{
				ComboBox combo = All(dlg).OfType<ComboBox>().First();
				// Network numbers start at 1, so networks.Length + 1 is one past the last number.
				// With 5 networks, "6" is entered and the error names 5.
				combo.Text = (networks.Length + 1).ToString();
				stOutOfRange = GoToError(dlg, combo);
				combo.Text = "NoSuchLabel";
				stUnknown = GoToError(dlg, combo);
				// The OK state is read while the unknown label is still in the box.
				bOkWhileWrong = OkButton(dlg).Enabled;
				// A valid label is entered last, so the OK pressed by GoTo jumps to network 1.
				combo.Text = stLabel;
			});
			Assert.Equal(string.Format(PlugInString("GoToNetwork_NetworkNumberOutOfRange"), networks.Length), stOutOfRange);
			Assert.Equal(PlugInString("GoToNetwork_InvalidNetworkNumberOrLabel"), stUnknown);
			Assert.False(bOkWhileWrong);
			Assert.Equal(Networks(editor)[1].Id, FocusedNetworkId(editor));

			// "3" is a one-based network number, so the focus lands on networks[2].
			GoTo(dlg => All(dlg).OfType<ComboBox>().First().Text = "3");
			Assert.Equal(Networks(editor)[2].Id, FocusedNetworkId(editor));
		}

		[Fact]
		public void CollapseAndExpandAllNetworks()
		{
			Editor editor = OpenProgram();
			SetOption("ShowNetworkTitle", true);
			try
			{
				Host.Pump();
				var collapse = Command<CollapseAllNetworksCommand>();
				var expand = Command<ExpandAllNetworksCommand>();
				// The height of the first network with everything expanded, to compare against
				// after collapsing and expanding.
				int nHeight = FirstNetworkCell(editor).Height;
				Assert.True(collapse.Enabled);
				Assert.False(expand.Enabled);

				Host.Setup.RunBatchLine("network collapseallnetwork");
				Assert.False(collapse.Enabled);
				Assert.True(expand.Enabled);
				// A collapsed network keeps only its header.
				Assert.True(FirstNetworkCell(editor).Height < nHeight);
				long lTitle = Networks(editor)[0].Id | Title;
				// The title cell is found by its tag, which proves that the header survives the
				// collapse.
				Assert.Contains(All(FirstNetworkCell(editor).Cells), c => lTitle.Equals(c.Tag));

				Host.Setup.RunBatchLine("network expandallnetwork");
				Assert.True(collapse.Enabled);
				Assert.False(expand.Enabled);
				// Expanding brings back the exact height, not just a larger one.
				Assert.Equal(nHeight, FirstNetworkCell(editor).Height);
			}
			finally
			{
				// Everything is expanded again before the title row is hidden, so later tests see
				// expanded networks.
				Host.Setup.RunBatchLine("network expandallnetwork");
				SetOption("ShowNetworkTitle", false);
			}
		}

		[Fact]
		public void ViewAsILAndBackWithILLines()
		{
			Editor editor = OpenProgram();
			// The listing and box pins before the IL round trip. It is compared after returning to
			// a graphic view.
			string stBefore = Shape(editor);
			try
			{
				Host.Setup.RunBatchLine("network viewasil");
				Host.Pump();
				// DefaultViewMode uses the strings "Il", "Ld" and "Fbd".
				Assert.Equal("Il", Host.Implementation(editor).DefaultViewMode);
				Assert.True(Command<ViewAsIL>().Checked);
				Assert.All(Networks(editor), n => Assert.True(((INetworkWithIL)n).ILActive));
				// The IL lines replace the graphic cells (LD xStart; OR xMotor; ANDN xStop; ST xMotor).
				Assert.Single(All(FirstNetworkCell(editor).Cells), c => c.Text == "xStart");

				SelectNetwork(editor, 0);
				// Inserting and then deleting an IL line must leave the line count unchanged.
				int nLines = ((INetworkWithIL)Networks(editor)[0]).ILLineCount;
				Host.Setup.RunBatchLine("network insertilline");
				Assert.Equal(nLines + 1, ((INetworkWithIL)Networks(editor)[0]).ILLineCount);
				Host.Setup.RunBatchLine("network deleteilline");
				Assert.Equal(nLines, ((INetworkWithIL)Networks(editor)[0]).ILLineCount);

				Host.Setup.RunBatchLine("network viewasladder");
				Host.Pump();
				Assert.Equal("Ld", Host.Implementation(editor).DefaultViewMode);
				Assert.True(Command<ViewAsLD>().Checked);
				Assert.False(Command<ViewAsIL>().Checked);
				Assert.All(Networks(editor), n => Assert.False(((INetworkWithIL)n).ILActive));
				// Back from IL the networks are as before: the TON call feeding xDone, the boxes' pins.
				Assert.Equal(stBefore, Shape(editor));

				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
				Assert.Equal("Fbd", Host.Implementation(editor).DefaultViewMode);
				Assert.True(Command<ViewAsFBD>().Checked);
			}
			finally
			{
				Host.Setup.RunBatchLine("network viewasfbd");
				Host.Pump();
			}
		}

		[Fact]
		public void LanguageModelDialogShowsPlainAndStructured()
		{
			OpenProgram();
			string stStructured = null, stPlain = null;
			// The action is registered before the command runs, because the command shows the
			// dialog modally. The action reads the text boxes, unticks the first check box and
			// closes the dialog.
			WhileModal<LanguageModelDialog>(dlg =>
			{
				TextBox[] boxes = All(dlg).OfType<TextBox>().ToArray();
				stStructured = string.Join("\n", boxes.Select(b => b.Text));
				// With the check box cleared, the plain form is shown. It has "(* Network 1 *)"
				// headers, which the structured form lacks.
				All(dlg).OfType<CheckBox>().First().Checked = false;
				stPlain = string.Join("\n", boxes.Select(b => b.Text));
				dlg.Close();
			});
			Host.Setup.RunBatchLine("nwl viewlanguagemodel");
			Assert.Contains("xMotor := AND(OR(xStart, xMotor), NOT xStop);", stStructured);
			Assert.DoesNotContain("(* Network", stStructured);
			Assert.Contains("xMotor := AND(OR(xStart, xMotor), NOT xStop);", stPlain);
			Assert.Contains("(* Network 1 *)", stPlain);
		}

		// ---- helpers ----

		private static T Command<T>()
		{
			// The first registered command of that type; throws if none is registered.
			return Host.Setup.Commands.OfType<T>().First();
		}

		private static INetwork[] Networks(Editor editor)
		{
			return Host.Implementation(editor).NetworkList;
		}

		/// <summary>The listing and each box's type, output pins and output operands ("main" where the tree goes on).</summary>
		private static string Shape(Editor editor)
		{
			// Walks every item tree of every network and keeps only the boxes. A null output
			// operand, where the tree continues, is written as "main".
			var boxes = Networks(editor).SelectMany(n => Enumerable.Range(0, n.NetworkItemCount).SelectMany(i => Trees(n.GetTree(i)))).OfType<IBoxTreeBox>();
			// The plain snippet comes first, then one "Type(pins => operands)" entry per box,
			// joined by spaces.
			return ((ILanguageModelSnippetProvider)Host.Implementation(editor)).GetImplementationSnippet() + string.Join(" ", boxes.Select(b =>
				b.BoxType + "(" + string.Join(",", b.OutputParams.Names) + " => " + string.Join(",", b.Outputs.List.Select(o => o == null ? "main" : o.OperandExpr)) + ")"));
		}

		private static GfxCell FirstNetworkCell(Editor editor)
		{
			return Gfx(editor).Cells[0];
		}


		private static long FocusedNetworkId(Editor editor)
		{
			GfxCell cell = Gfx(editor).FocusedCell;
			// Returns -1 when nothing has focus. Otherwise it returns the tag of the focused
			// cell's top-level parent, which is the network cell whose tag holds the network id.
			return cell == null ? -1L : (long)cell.TopLevelParent.Tag;
		}

		/// <summary>Selects the network at the index as a click on its number does.</summary>
		private static void SelectNetwork(Editor editor, int nIndex)
		{
			// Selects element 0 at the network id's position, with length -1.
			editor.Select(PositionHelper.CombinePosition(Networks(editor)[nIndex].Id, 0), -1);
			Host.Pump();
		}

		/// <summary>Opens the in-place editor of the header text cell (as a double click does), types the text and leaves the cell.</summary>
		private static void EditInPlace(Editor editor, long lPosition, string stText)
		{
			editor.Select(PositionHelper.CombinePosition(lPosition, 0), -1);
			GfxCell cell = Gfx(editor).FocusedCell;
			// Makes sure the focus is on the header cell the position names before editing starts.
			Assert.Equal(lPosition, cell.Tag);
			// The parameterless BeginEdit is invoked by reflection.
			cell.GetType().GetMethod("BeginEdit", Type.EmptyTypes).Invoke(cell, null);
			// The first visible text box of the editor is the in-place editor just opened.
			TextBoxBase box = All(editor).OfType<TextBoxBase>().First(b => b.Visible);
			box.Text = stText;
			// Selecting network 0 moves the focus out of the cell. The callers then read the typed
			// text back from the model.
			SelectNetwork(editor, 0);
		}

		/// <summary>Runs the go-to command; the action fills in the dialog, which is then confirmed.</summary>
		private static void GoTo(Action<GoToDialog> fill)
		{
			// The fill action is registered before the command so that it runs while the modal
			// dialog is open. It ends by pressing OK.
			WhileModal<GoToDialog>(dlg =>
			{
				fill(dlg);
				OkButton(dlg).PerformClick();
			});
			Host.Setup.RunBatchLine("network goto");
			Host.Pump();
		}

		private static Button OkButton(Form dlg)
		{
			// The OK button is found by its DialogResult, not by its text.
			return All(dlg).OfType<Button>().First(b => b.DialogResult == DialogResult.OK);
		}

		private static string GoToError(GoToDialog dlg, Control combo)
		{
			// Reads the dialog's private _errorProvider field. GetError returns an empty string
			// when the control has no error.
			ErrorProvider errors = (ErrorProvider)typeof(GoToDialog).GetField("_errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
			return errors.GetError(combo);
		}

		/// <summary>A text of the plug-in's string table.</summary>
		private static string PlugInString(string stName)
		{
			// The Strings class is looked up by name in the plug-in assembly, and its properties
			// may be non-public.
			Type strings = typeof(Editor).Assembly.GetType("PELTELOR.ElreVia.NWLEditor.Strings");
			return (string)strings.GetProperty(stName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
		}

		/// <summary>Sets a network editor option as the options page does on OK.</summary>
		private static void SetOption(string stName, object value)
		{
			Type options = typeof(Editor).Assembly.GetType("PELTELOR.ElreVia.NWLEditor.Options");
			// The Options type and its Singleton property are reached by reflection. The named
			// property is then set on that instance; callers pass enum contents cast to int and
			// flags as bool.
			object singleton = options.GetProperty("Singleton", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
			options.GetProperty(stName).SetValue(singleton, value);
		}
	}
}
