/*
 * Runs LD commands against the sample program in the ladder view and compares the text of one
 * network before and after. OpenLD opens the editor, switches the view and checks network 1
 * against Rung. A test then focuses a contact, coil or connector by a tag built from an item's Id,
 * runs a batch line and compares Listing. OnContact and OnCoil wrap that sequence and call UndoAll
 * in finally, so network 1 is rolled back to Rung even when an assert fails. ContactId, CoilId and
 * FindParallel search the trees for the Ids the tags are built from. Unqualified helpers such as
 * Focus, Run, Trees and Gfx resolve through the static import of Host.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;
using static NWLEditor.Tests.Host;

namespace NWLEditor.Tests
{
	/// <summary>
	/// LD jobs on the sample program (network 1: xMotor := (xStart OR xMotor) AND NOT xStop) in the LD
	/// view, run as the host's batch runs them on the focused element: contacts, coils, branches (also by
	/// start/end point and in front of a box), pasting contacts, negation, edges and set/reset.
	/// </summary>
	public class LdJobsTests
	{
		public LdJobsTests()
		{
			// Only the host is reset here; each test opens its own editor through OpenLD.
			Host.Reset();
		}

		/// <summary>
		/// These kind bits are ORed onto an item's Id to form the cell tag for a contact, a coil or
		/// the main connector.
		/// </summary>
		private const long ContactCode = 0x600000000000L;
		private const long CoilCode = 0x200000000000L;
		private const long MainConnectorCode = 0x500000000000L;

		/// <summary>
		/// The text network 1 must show before any change. OpenLD checks against it and UndoAll
		/// stops once it is back.
		/// </summary>
		private const string Rung = "xMotor := AND(OR(xStart, xMotor), NOT xStop);";

		// ---- helpers ----

		private static PELTELOR.ElreVia.NWLEditor.NWLEditor OpenLD()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Run("network viewasladder");
			// Checking the starting text makes a change left over in network 1 show up here,
			// before the command runs.
			Assert.Equal(Rung, Listing(editor, 1));
			return editor;
		}

		/// <summary>The language model text of a network (the implementation object's snippet listing).</summary>
		private static string Listing(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, int nNetwork)
		{
			// The appended marker gives the last network an end, so the search for the next marker
			// below always succeeds.
			string st = ((ILanguageModelSnippetProvider)Host.Implementation(editor)).GetImplementationSnippet() + "(* Network ";
			int nStart = st.IndexOf("(* Network " + nNetwork + " *)");
			// The listing starts on the line after the network's marker. For network 1 that is the
			// line after "(* Network 1 *)", and it runs up to the next "(* Network ".
			nStart = st.IndexOf('\n', nStart) + 1;
			// Trim and the newline replacement turn the statements into one line, such as Rung.
			return st.Substring(nStart, st.IndexOf("(* Network ", nStart) - nStart).Trim().Replace("\n", " ");
		}

		/// <summary>The language model's declarations, plain and structured.</summary>
		private static string Declarations(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			INWLImplementationObject impl = Host.Implementation(editor);
			Operator op;
			string stFormat;
			// The structured snippet is requested with a null first argument, and its out values
			// are not used.
			return (((ILanguageModelSnippetProvider)impl).GetDeclarationSnippet() + " " + ((IStructuredLanguageModelSnippetProvider)impl).GetStructuredDeclarationSnippet(null, out op, out stFormat)).Trim();
		}

		private static long ContactId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, int nNetwork, string stName)
		{
			// nNetwork counts from 1.
			INetwork nw = Host.Implementation(editor).NetworkList[nNetwork - 1];
			// Each network item is searched in turn. The first operand tree whose text matches
			// wins, and an unknown name throws.
			for (int i = 0; i < nw.NetworkItemCount; i++)
				foreach (var t in Trees(nw.GetTree(i)))
					if (t is IBoxTreeOperand && ((IBoxTreeOperand)t).Operand.OperandExpr == stName)
						return t.Id;
			throw new ArgumentException(stName);
		}

		private static IBoxTreeParallel FindParallel(IBoxTree t, long lSkipId)
		{
			// Callers here pass -1, so the first parallel found is returned.
			if (t is IBoxTreeParallel && t.Id != lSkipId)
				return (IBoxTreeParallel)t;
			// Children are visited in order: the assignment's RValue, the box inputs, or the
			// parallel's input followed by its branches. Null children are skipped and the first
			// match ends the search.
			var children = new List<IBoxTree>();
			if (t is IBoxTreeAssign) children.Add(((IBoxTreeAssign)t).RValue);
			else if (t is IBoxTreeBox) children.AddRange(((IBoxTreeBox)t).InputItemList);
			else if (t is IBoxTreeParallel) { children.Add(((IBoxTreeParallel)t).Input); children.AddRange(((IBoxTreeParallel)t).Trees); }
			foreach (var c in children)
			{
				var p = c == null ? null : FindParallel(c, lSkipId);
				if (p != null)
					return p;
			}
			return null;
		}

		private static long CoilId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			// The coil is the first output of tree 0 in network 1, i.e. xMotor.
			return ((IBoxTreeAssign)Host.Implementation(editor).NetworkList[0].GetTree(0)).Outputs.List[0].Id;
		}

		private static void UndoAll(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			// Undo runs at most 10 times. It stops as soon as network 1 reads Rung again or
			// nothing is left to undo, and pumps after each step.
			for (int i = 0; i < 10 && Listing(editor, 1) != Rung && editor.CanExecuteStandardCommand(Undo); i++)
			{
				editor.ExecuteStandardCommand(Undo);
				Host.Pump();
			}
		}

		/// <summary>A key pressed in the editor's drawing area.</summary>
		private static void PressKey(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Keys key)
		{
			// OnKeyDown is protected on Control, so it is invoked by reflection on the drawing
			// control.
			MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
			onKeyDown.Invoke(Gfx(editor), new object[] { new KeyEventArgs(key) });
			Host.Pump();
		}

		private static void OnContact(string stName, string stLine, string stExpected)
		{
			var editor = OpenLD();
			try
			{
				Focus(editor, ContactId(editor, 1, stName), ContactCode);
				// A disabled command fails here, before Run is called.
				Assert.True(Command(stLine).Enabled);
				Run(stLine);
				Assert.Equal(stExpected, Listing(editor, 1));
			}
			finally
			{
				// The undo runs even when an assert fails, leaving network 1 as Rung for the next
				// test.
				UndoAll(editor);
			}
		}

		private static void OnCoil(string stLine, string stExpected)
		{
			var editor = OpenLD();
			try
			{
				Focus(editor, CoilId(editor), CoilCode);
				Assert.True(Command(stLine).Enabled);
				Run(stLine);
				Assert.Equal(stExpected, Listing(editor, 1));
			}
			finally
			{
				UndoAll(editor);
			}
		}

		// ---- contacts ----

		[Fact]
		public void InsertContactGoesLeftOfTheFocusedContact()
		{
			OnContact("xStop", "network insertcontact", "xMotor := AND(OR(xStart, xMotor), , NOT xStop);");
		}

		[Fact]
		public void InsertNegatedContactGoesLeftNegated()
		{
			OnContact("xStop", "network insertnegatedcontact", "xMotor := AND(OR(xStart, xMotor), NOT , NOT xStop);");
		}

		[Fact]
		public void InsertContactRightGoesRightOfTheFocusedContact()
		{
			OnContact("xStop", "network insertcontactright", "xMotor := AND(OR(xStart, xMotor), NOT xStop, );");
		}

		[Fact]
		public void InsertContactParallelGoesAbove()
		{
			OnContact("xStop", "network insertcontactparallel", "xMotor := AND(OR(xStart, xMotor), OR(, NOT xStop));");
		}

		[Fact]
		public void InsertContactParallelBelowGoesBelow()
		{
			OnContact("xStop", "network insertcontactparallelbelow", "xMotor := AND(OR(xStart, xMotor), OR(NOT xStop, ));");
		}

		[Fact]
		public void InsertNegatedContactParallelBelowGoesBelowNegated()
		{
			OnContact("xStop", "network insertnegatedcontactparallelbelow", "xMotor := AND(OR(xStart, xMotor), OR(NOT xStop, NOT ));");
		}

		// ---- coils ----

		[Fact]
		public void InsertCoilAddsACoilToTheRung()
		{
			// The new coil adds an unnamed assignment of the same expression in front of the
			// existing rung.
			OnCoil("network insertcoil", ":= AND(OR(xStart, xMotor), NOT xStop); " + Rung);
		}

		[Fact]
		public void InsertSetCoilAddsASetCoil()
		{
			OnCoil("network insertsetcoil", "S= AND(OR(xStart, xMotor), NOT xStop); " + Rung);
		}

		[Fact]
		public void InsertResetCoilAddsAResetCoil()
		{
			OnCoil("network insertresetcoil", "R= AND(OR(xStart, xMotor), NOT xStop); " + Rung);
		}

		// ---- branches ----

		[Fact]
		public void InsertBranchSplitsTheRung()
		{
			var editor = OpenLD();
			try
			{
				Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
				Assert.True(Command("network insertbranch").Enabled);
				int nItems = Host.Implementation(editor).NetworkList[0].NetworkItemCount;
				// Before the branch, the language model declares nothing.
				Assert.Equal(string.Empty, Declarations(editor));
				Run("network insertbranch");
				INetwork nw = Host.Implementation(editor).NetworkList[0];
				// Two items are added. Tree 0 becomes a demux whose VarId n names the variable
				// __BRANCHn, which takes the expression; xMotor then reads __BRANCHn.
				Assert.Equal(nItems + 2, nw.NetworkItemCount);
				IBoxTreeDemux source = (IBoxTreeDemux)nw.GetTree(0);
				Assert.StartsWith("__BRANCH" + source.VarId + " := AND(OR(xStart, xMotor), NOT xStop); xMotor := __BRANCH" + source.VarId + ";", Listing(editor, 1));
				// The language model declares the variable the listing introduces.
				Assert.Equal("__BRANCH" + source.VarId + " : BOOL; __BRANCH" + source.VarId + " : BOOL;", Declarations(editor));
			}
			finally
			{
				UndoAll(editor);
			}
		}

		[Fact]
		public void BranchAboveAndBelowNeedABranchConnector()
		{
			var editor = OpenLD();
			Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
			// With a plain contact focused, and no branch connector, both commands are refused.
			Assert.False(Command("network insertbranchabove").Enabled);
			Assert.False(Command("network insertbranchbelow").Enabled);
		}

		[Fact]
		public void SetBranchPointStoresTheStartAndEscCancelsIt()
		{
			var editor = OpenLD();
			long lStart = ContactId(editor, 1, "xStart");
			// The false argument focuses the connector on xStart's left; the later call with true
			// focuses its right side.
			FocusCell(editor, "NWLNavigationConnectorCell", lStart | ContactCode, false);
			ICommand cmd = Command("network setbranchpoint");
			Assert.True(cmd.Enabled);
			// The command's name is kept so the check can see it change once a start is stored,
			// and change back after Escape.
			string stStartName = cmd.Name;
			Run("network setbranchpoint");
			Assert.NotNull(editor.BranchStartPoint);
			Assert.NotEqual(stStartName, cmd.Name);
			// The end point: the right side of xStart is offered, the main connector is not (it belongs to the start's rung end).
			FocusCell(editor, "NWLNavigationConnectorCell", lStart | ContactCode, true);
			Assert.True(cmd.Enabled);
			PressKey(editor, Keys.Escape);
			Assert.Null(editor.BranchStartPoint);
			Assert.Equal(stStartName, cmd.Name);
			Assert.Equal(Rung, Listing(editor, 1));
		}

		// ---- negate, edge, set/reset ----

		[Fact]
		public void NegateTogglesTheCoil()
		{
			var editor = OpenLD();
			try
			{
				Focus(editor, CoilId(editor), CoilCode);
				Run("network negate");
				// Negating the coil wraps the whole expression in NOT, and a second negate brings
				// back Rung.
				Assert.Equal("xMotor := NOT AND(OR(xStart, xMotor), NOT xStop);", Listing(editor, 1));
				Focus(editor, CoilId(editor), CoilCode);
				Run("network negate");
				Assert.Equal(Rung, Listing(editor, 1));
			}
			finally
			{
				UndoAll(editor);
			}
		}

		[Fact]
		public void NegateTogglesAContact()
		{
			OnContact("xStop", "network negate", "xMotor := AND(OR(xStart, xMotor), xStop);");
		}

		[Fact]
		public void TriggerCyclesNoneRisingFalling()
		{
			var editor = OpenLD();
			try
			{
				long lId = ContactId(editor, 1, "xStart");
				var seen = new List<string>();
				for (int i = 0; i < 3; i++)
				{
					// The same Id is focused on every pass, and three runs cycle the contact
					// through R_TRIG, F_TRIG and back to none.
					Focus(editor, lId, ContactCode);
					Assert.True(Command("network trigger").Enabled);
					Run("network trigger");
					seen.Add(Listing(editor, 1));
				}
				Assert.Equal(new[]
				{
					"xMotor := AND(OR(R_TRIG(xStart), xMotor), NOT xStop);",
					"xMotor := AND(OR(F_TRIG(xStart), xMotor), NOT xStop);",
					Rung
				}, seen);
			}
			finally
			{
				UndoAll(editor);
			}
		}

		[Fact]
		public void SetResetCyclesNoneSetReset()
		{
			var editor = OpenLD();
			try
			{
				var seen = new List<string>();
				for (int i = 0; i < 3; i++)
				{
					// The coil is focused again on each pass, and three runs cycle it through S=,
					// R= and back to :=.
					Focus(editor, CoilId(editor), CoilCode);
					Assert.True(Command("network set").Enabled);
					Run("network set");
					seen.Add(Listing(editor, 1));
				}
				Assert.Equal(new[]
				{
					"xMotor S= AND(OR(xStart, xMotor), NOT xStop);",
					"xMotor R= AND(OR(xStart, xMotor), NOT xStop);",
					Rung
				}, seen);

				// Space on a set coil takes the set away.
				Focus(editor, CoilId(editor), CoilCode);
				Run("network set");
				Focus(editor, CoilId(editor), CoilCode);
				// The space is raised as a key press on the drawing control.
				Raise(Gfx(editor), "OnKeyPress", new KeyPressEventArgs(' '));
				Host.Pump();
				Assert.Equal(Rung, Listing(editor, 1));
			}
			finally
			{
				UndoAll(editor);
			}
		}

		[Fact]
		public void EnabledRefusesCoilJobsOnContactsAndContactJobsOnCoils()
		{
			var editor = OpenLD();
			Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
			// With a contact focused, the coil jobs and the parallel mode toggle are refused.
			foreach (string stLine in new[] { "network insertcoil", "network insertsetcoil", "network insertresetcoil", "network set", "parallel togglemode" })
				Assert.False(Command(stLine).Enabled, stLine);
			Focus(editor, CoilId(editor), CoilCode);
			// With the coil focused, the contact and branch jobs are refused.
			foreach (string stLine in new[] { "network insertcontact", "network insertnegatedcontact", "network trigger", "network insertbranch" })
				Assert.False(Command(stLine).Enabled, stLine);
			// In the FBD view, the contact and branch-point jobs are refused as well. The ladder
			// view is restored in finally.
			Run("network viewasfbd");
			try
			{
				Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
				foreach (string stLine in new[] { "network insertcontact", "network insertcontactright", "network setbranchpoint" })
					Assert.False(Command(stLine).Enabled, stLine);
			}
			finally
			{
				Run("network viewasladder");
			}
		}

		// ---- branches by start/end point, in front of a box, and pasted contacts ----

		[Fact]
		public void BranchPointFromLeftToRightOfXStopInsertsAParallelBranchWhoseModeToggles()
		{
			var editor = OpenLD();
			// The start is the connector left of xStop and the end is the main connector of tree
			// 0. The branch therefore spans xStop, and its new branch holds an empty contact
			// (???).
			FocusCell(editor, "NWLNavigationConnectorCell", ContactId(editor, 1, "xStop") | ContactCode, false);
			Run("network setbranchpoint");
			FocusCell(editor, "NWLMainConnectorCell", Host.Implementation(editor).NetworkList[0].GetTree(0).Id | MainConnectorCode, false);
			Assert.True(Command("network setbranchpoint").Enabled);
			Run("network setbranchpoint");
			Assert.Null(editor.BranchStartPoint);
			Assert.Equal("xMotor := AND(OR(xStart, xMotor), (NOT xStop OR ???));", Listing(editor, 1));
			// The new branch's brace switches the parallel's mode.
			IBoxTreeParallel parallel = FindParallel(Host.Implementation(editor).NetworkList[0].GetTree(0), -1);
			Assert.NotNull(parallel);
			OperationMode before = parallel.Mode;
			FocusCell(editor, "NWLBraceConnectorCell", parallel.Id | 0x800000000000L, false);
			// A click on the brace selects it alone.
			Gfx(editor).DeselectAll();
			Gfx(editor).SelectCell(Gfx(editor).FocusedCell, true);
			Assert.True(Command("parallel togglemode").Enabled);
			Run("parallel togglemode");
			parallel = FindParallel(Host.Implementation(editor).NetworkList[0].GetTree(0), -1);
			// The mode flips from whichever of Exclusive and Parallel it was to the other.
			Assert.Equal(before == OperationMode.Exclusive ? OperationMode.Parallel : OperationMode.Exclusive, parallel.Mode);
		}

		[Fact]
		public void BranchInFrontOfABoxThenBranchesAboveAndBelowAtItsConnector()
		{
			var editor = OpenLD();
			// xMotor in network 2 is the contact in front of the box. The branch makes tree 0 a
			// demux whose VarId names the __BRANCH variable.
			Focus(editor, ContactId(editor, 2, "xMotor"), ContactCode);
			Run("network insertbranch");
			INetwork nw = Host.Implementation(editor).NetworkList[1];
			int nVar = ((IBoxTreeDemux)nw.GetTree(0)).VarId;
			// The network is painted (its TON box is there), not replaced by the paint error.
			long lTon = ((IBoxTreeAssign)nw.GetTree(1)).RValue.Id;
			// The TON's RValue Id with the same kind bits as ContactCode is the box cell's tag,
			// looked for among all cells.
			Assert.Contains(All(Gfx(editor).Cells), c => c.Tag is long && (long)c.Tag == (lTon | 0x600000000000L));
			FocusCell(editor, "NWLBranchConnectorCell", -1, false);
			Assert.True(Command("network insertbranchabove").Enabled);
			Run("network insertbranchabove");
			string stBranch = "__BRANCH" + nVar;
			string stRung = "xDone := tonDelay(IN := " + stBranch + ", PT := tDelay).Q; " + stBranch + ";";
			// insertbranchabove adds a bare __BRANCHn statement between the branch assignment and
			// the rung.
			Assert.Equal(stBranch + " := xMotor; " + stBranch + "; " + stRung, Listing(editor, 2));
			// The first branch connector is now the new top one: below it comes another, still above the rung.
			FocusCell(editor, "NWLBranchConnectorCell", -1, false);
			Run("network insertbranchbelow");
			Assert.Equal(stBranch + " := xMotor; " + stBranch + "; " + stBranch + "; " + stRung, Listing(editor, 2));
		}

		private static void CopyXStartThenPaste(string stLine, string stExpected)
		{
			var editor = OpenLD();
			Focus(editor, ContactId(editor, 1, "xStart"), ContactCode);
			// xStart is copied through the editor's standard Copy with xStart focused; the paste
			// then targets xStop.
			editor.ExecuteStandardCommand(Copy);
			Host.Pump();
			Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
			Assert.True(Command(stLine).Enabled);
			Run(stLine);
			Assert.Equal(stExpected, Listing(editor, 1));
		}

		[Fact]
		public void PasteAboveXStop()
		{
			// With nothing copied the paste does nothing.
			var editor = OpenLD();
			// The clipboard is cleared so that the empty-paste check does not depend on an earlier
			// copy.
			Clipboard.Clear();
			Focus(editor, ContactId(editor, 1, "xStop"), ContactCode);
			Run("network pasteabove");
			Assert.Equal(Rung, Listing(editor, 1));
			// Pasting above puts xStart first in a new OR with NOT xStop.
			CopyXStartThenPaste("network pasteabove", "xMotor := AND(OR(xStart, xMotor), OR(xStart, NOT xStop));");
		}

		[Fact]
		public void PasteBelowXStop()
		{
			// Pasting below puts xStart second in the new OR.
			CopyXStartThenPaste("network pastebelow", "xMotor := AND(OR(xStart, xMotor), OR(NOT xStop, xStart));");
		}

		[Fact]
		public void PasteRightOfXStop()
		{
			// Pasting right appends xStart as one more AND input after NOT xStop.
			CopyXStartThenPaste("network pasteright", "xMotor := AND(OR(xStart, xMotor), NOT xStop, xStart);");
		}
	}
}
