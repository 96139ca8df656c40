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
	/// LD branch jobs on the sample program (network 1: xMotor := (xStart OR xMotor) AND NOT xStop) in the LD
	/// view: parallel branch by start/end point and its mode, pasting contacts, and branches in front of a box.
	/// </summary>
	public class LdBranchJobsTests
	{
		public LdBranchJobsTests()
		{
			Host.Reset();
		}

		private const long ContactCode = 0x600000000000L;
		private const long MainConnectorCode = 0x500000000000L;
		private static readonly Guid Copy = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private const string Rung = "xMotor := AND(OR(xStart, xMotor), NOT xStop);";

		// ---- helpers ----

		private static PELTELOR.ElreVia.NWLEditor.NWLEditor OpenLD()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Run("network viewasladder");
			Assert.Equal(Rung, Listing(editor, 1));
			return editor;
		}

		/// <summary>The language model text of a network (the implementation object's snippet listing).</summary>
		private static string Listing(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, int nNetwork)
		{
			string st = ((ILanguageModelSnippetProvider)Host.Implementation(editor)).GetImplementationSnippet() + "(* Network ";
			int nStart = st.IndexOf("(* Network " + nNetwork + " *)");
			nStart = st.IndexOf('\n', nStart) + 1;
			return st.Substring(nStart, st.IndexOf("(* Network ", nStart) - nStart).Trim().Replace("\n", " ");
		}

		private static long ContactId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, int nNetwork, string stName)
		{
			INetwork nw = Host.Implementation(editor).NetworkList[nNetwork - 1];
			for (int i = 0; i < nw.NetworkItemCount; i++)
				foreach (var t in Trees(nw.GetTree(i)))
					if (t is IBoxTreeOperand && ((IBoxTreeOperand)t).Operand.OperandExpr == stName)
						return t.Id;
			throw new ArgumentException(stName);
		}

		private static IBoxTreeParallel FindParallel(IBoxTree t, long lSkipId)
		{
			if (t is IBoxTreeParallel && t.Id != lSkipId)
				return (IBoxTreeParallel)t;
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

		// ---- jobs ----

		[Fact]
		public void BranchPointFromLeftToRightOfXStopInsertsAParallelBranchWhoseModeToggles()
		{
			var editor = OpenLD();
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
			Assert.Equal(before == OperationMode.Exclusive ? OperationMode.Parallel : OperationMode.Exclusive, parallel.Mode);
		}

		[Fact]
		public void BranchInFrontOfABoxThenBranchesAboveAndBelowAtItsConnector()
		{
			var editor = OpenLD();
			Focus(editor, ContactId(editor, 2, "xMotor"), ContactCode);
			Run("network insertbranch");
			INetwork nw = Host.Implementation(editor).NetworkList[1];
			int nVar = ((IBoxTreeDemux)nw.GetTree(0)).VarId;
			// The network is painted (its TON box is there), not replaced by the paint error.
			long lTon = ((IBoxTreeAssign)nw.GetTree(1)).RValue.Id;
			Assert.Contains(All(Gfx(editor).Cells), c => c.Tag is long && (long)c.Tag == (lTon | 0x600000000000L));
			FocusCell(editor, "NWLBranchConnectorCell", -1, false);
			Assert.True(Command("network insertbranchabove").Enabled);
			Run("network insertbranchabove");
			string stBranch = "__BRANCH" + nVar;
			string stRung = "xDone := tonDelay(IN := " + stBranch + ", PT := tDelay).Q; " + stBranch + ";";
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
			CopyXStartThenPaste("network pasteabove", "xMotor := AND(OR(xStart, xMotor), OR(xStart, NOT xStop));");
		}

		[Fact]
		public void PasteBelowXStop()
		{
			CopyXStartThenPaste("network pastebelow", "xMotor := AND(OR(xStart, xMotor), OR(NOT xStop, xStart));");
		}

		[Fact]
		public void PasteRightOfXStop()
		{
			CopyXStartThenPaste("network pasteright", "xMotor := AND(OR(xStart, xMotor), NOT xStop, xStart);");
		}

	}
}
