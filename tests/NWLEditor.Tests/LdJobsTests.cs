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
	/// view, run as the host's batch runs them on the focused element. Each test undoes its changes.
	/// </summary>
	public class LdJobsTests
	{
		public LdJobsTests()
		{
			Host.Reset();
		}

		private const long ContactCode = 0x600000000000L;
		private const long CoilCode = 0x200000000000L;
		private static readonly Guid Undo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

		private const string Rung = "xMotor := AND(OR(xStart, xMotor), NOT xStop);";

		// ---- helpers ----

		private static PELTELOR.ElreVia.NWLEditor.NWLEditor OpenLD()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Host.Setup.RunBatchLine("network viewasladder");
			Host.Pump();
			Assert.Equal(Rung, FirstRung(editor));
			return editor;
		}

		/// <summary>The language model text of network 1 (the implementation object's snippet listing).</summary>
		private static string FirstRung(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			string st = ((ILanguageModelSnippetProvider)Host.Implementation(editor)).GetImplementationSnippet();
			int nStart = st.IndexOf('\n') + 1;
			return st.Substring(nStart, st.IndexOf("(* Network 2 *)") - nStart).Trim().Replace("\n", " ");
		}

		private static long ContactId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, string stName)
		{
			INetwork nw = Host.Implementation(editor).NetworkList[0];
			foreach (var t in Trees(nw.GetTree(0)))
				if (t is IBoxTreeOperand && ((IBoxTreeOperand)t).Operand.OperandExpr == stName)
					return t.Id;
			throw new ArgumentException(stName);
		}

		private static long CoilId(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			return ((IBoxTreeAssign)Host.Implementation(editor).NetworkList[0].GetTree(0)).Outputs.List[0].Id;
		}

		private static void UndoAll(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			for (int i = 0; i < 10 && FirstRung(editor) != Rung && editor.CanExecuteStandardCommand(Undo); i++)
			{
				editor.ExecuteStandardCommand(Undo);
				Host.Pump();
			}
		}

		/// <summary>A key pressed in the editor's drawing area.</summary>
		private static void PressKey(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Keys key)
		{
			MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
			onKeyDown.Invoke(Gfx(editor), new object[] { new KeyEventArgs(key) });
			Host.Pump();
		}

		private static void OnContact(string stName, string stLine, string stExpected)
		{
			var editor = OpenLD();
			try
			{
				Focus(editor, ContactId(editor, stName), ContactCode);
				Assert.True(Command(stLine).Enabled);
				Run(stLine);
				Assert.Equal(stExpected, FirstRung(editor));
			}
			finally
			{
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
				Assert.Equal(stExpected, FirstRung(editor));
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
				Focus(editor, ContactId(editor, "xStop"), ContactCode);
				Assert.True(Command("network insertbranch").Enabled);
				int nItems = Host.Implementation(editor).NetworkList[0].NetworkItemCount;
				Run("network insertbranch");
				INetwork nw = Host.Implementation(editor).NetworkList[0];
				Assert.Equal(nItems + 2, nw.NetworkItemCount);
				IBoxTreeDemux source = (IBoxTreeDemux)nw.GetTree(0);
				Assert.StartsWith("__BRANCH" + source.VarId + " := AND(OR(xStart, xMotor), NOT xStop); xMotor := __BRANCH" + source.VarId + ";", FirstRung(editor));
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
			Focus(editor, ContactId(editor, "xStop"), ContactCode);
			Assert.False(Command("network insertbranchabove").Enabled);
			Assert.False(Command("network insertbranchbelow").Enabled);
		}

		[Fact]
		public void SetBranchPointStoresTheStartAndEscCancelsIt()
		{
			var editor = OpenLD();
			long lStart = ContactId(editor, "xStart");
			FocusCell(editor, "NWLNavigationConnectorCell", lStart | ContactCode, false);
			ICommand cmd = Command("network setbranchpoint");
			Assert.True(cmd.Enabled);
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
			Assert.Equal(Rung, FirstRung(editor));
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
				Assert.Equal("xMotor := NOT AND(OR(xStart, xMotor), NOT xStop);", FirstRung(editor));
				Focus(editor, CoilId(editor), CoilCode);
				Run("network negate");
				Assert.Equal(Rung, FirstRung(editor));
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
				long lId = ContactId(editor, "xStart");
				var seen = new List<string>();
				for (int i = 0; i < 3; i++)
				{
					Focus(editor, lId, ContactCode);
					Assert.True(Command("network trigger").Enabled);
					Run("network trigger");
					seen.Add(FirstRung(editor));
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
					Focus(editor, CoilId(editor), CoilCode);
					Assert.True(Command("network set").Enabled);
					Run("network set");
					seen.Add(FirstRung(editor));
				}
				Assert.Equal(new[]
				{
					"xMotor S= AND(OR(xStart, xMotor), NOT xStop);",
					"xMotor R= AND(OR(xStart, xMotor), NOT xStop);",
					Rung
				}, seen);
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
			Focus(editor, ContactId(editor, "xStop"), ContactCode);
			foreach (string stLine in new[] { "network insertcoil", "network insertsetcoil", "network insertresetcoil", "network set", "parallel togglemode" })
				Assert.False(Command(stLine).Enabled, stLine);
			Focus(editor, CoilId(editor), CoilCode);
			foreach (string stLine in new[] { "network insertcontact", "network insertnegatedcontact", "network trigger", "network insertbranch" })
				Assert.False(Command(stLine).Enabled, stLine);
			Run("network viewasfbd");
			try
			{
				Focus(editor, ContactId(editor, "xStop"), ContactCode);
				foreach (string stLine in new[] { "network insertcontact", "network insertcontactright", "network setbranchpoint" })
					Assert.False(Command(stLine).Enabled, stLine);
			}
			finally
			{
				Run("network viewasladder");
			}
		}
	}
}
